/*
 * Runs a named-pipe server for string messages and gives each client a Connection built with the
 * Router. Connections are stored in the ConnectionManager by Id and looked up by the pipe
 * connection's id. Connect and disconnect events update the manager and raise ConnectionConnected
 * and ConnectionDisconnected, and each message goes to that Connection's OnReceiveMessage. A
 * message that arrives before the connect event has registered its client creates the Connection
 * on the spot.
 */
using MoltenCoreDotnet.NamedPipeWrapper;
using System;
using System.IO.Pipes;

namespace MoltenCoreDotnet.Gengar
{
    public class Server
    {
        private NamedPipeServer<string> namedPipeServer;
        private Router router;
        private ConnectionManager connectionManager = new ConnectionManager();

        public Server(string pipeName, Router router, PipeSecurity pipeSecurity = null)
        {
            this.namedPipeServer = new NamedPipeServer<string>(pipeName, pipeSecurity);
            this.router = router;

            this.namedPipeServer.Error += OnError;
            this.namedPipeServer.ClientConnected += OnConnectionConnected;
            this.namedPipeServer.ClientDisconnected += OnConnectionDisconnected;
            this.namedPipeServer.ClientMessage += OnConnectionMessage;

            // Handlers are attached before Start, so events from the first client are not missed.
            this.namedPipeServer.Start();
        }

        private void OnError(Exception ex)
        {
            Console.WriteLine("[Gengar.Server.Error] NamedPipeServer error, {0}", ex.Message);
        }

        public delegate void ConnectionEventHandler(Connection connection);
        public event ConnectionEventHandler ConnectionConnected;
        public event ConnectionEventHandler ConnectionDisconnected;

        private void OnConnectionConnected(NamedPipeConnection<string, string> namedPipeConnection)
        {
            var connection = new Connection(namedPipeConnection, router);
            connectionManager.AddConnection(connection);
            // A connection that an early message has already added was announced then, not again.
            if (connection == connectionManager.GetConnection(connection.Id)) {
                ConnectionConnected?.Invoke(connection);
            }
        }

        private void OnConnectionDisconnected(NamedPipeConnection<string, string> namedPipeConnection)
        {
            // ConnectionDisconnected fires only when the manager still held the connection; the
            // log line is written either way.
            var conn = connectionManager.DeleteConnection(namedPipeConnection.Id);
            if (conn != null) {
                ConnectionDisconnected?.Invoke(conn);
            }
            Console.WriteLine("[Gengar.Server.Info] client {0} disconnect", namedPipeConnection.Id);
        }

        private void OnConnectionMessage(NamedPipeConnection<string, string> namedPipeConnection, string rawMessage)
        {
            try {
                var conn = connectionManager.GetConnection(namedPipeConnection.Id);
                if (conn == null) {
                    Console.WriteLine("[Gengar.Server.Info] Connection (id: {0}) has not been added into connection manager. Add it now.", namedPipeConnection.Id);
                    OnConnectionConnected(namedPipeConnection);
                }
                // Looked up again rather than reusing conn, which is null on the first-message
                // path. Any exception, including a failed lookup, is caught and logged so it does
                // not reach the pipe server.
                connectionManager.GetConnection(namedPipeConnection.Id).OnReceiveMessage(namedPipeConnection, rawMessage);
            } catch (Exception e) {
                Console.WriteLine("[Gengar.Server.Error] OnConnectionMessage error [{0}]", e.Message);
            }
        }
    }
}
