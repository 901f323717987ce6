using System;
using System.IO.Pipes;
using System.Threading;

namespace MoltenCoreDotnet.NamedPipeWrapper
{
    public delegate void PipeExceptionEventHandler(Exception exception);

    /// <summary>
    /// Accepts clients on a named pipe, one NamedPipeServerStream per client, each read on its own
    /// background thread. T is the message type, a string on the wire.
    /// </summary>
    public class NamedPipeServer<T>
    {
        public event PipeExceptionEventHandler Error;
        public event ConnectionEventHandler<T, T> ClientConnected;
        public event ConnectionEventHandler<T, T> ClientDisconnected;
        public event ConnectionMessageEventHandler<T, T> ClientMessage;

        private readonly string pipeName;
        private readonly PipeSecurity pipeSecurity;
        private int lastConnectionId = 0;

        public NamedPipeServer(string pipeName, PipeSecurity pipeSecurity)
        {
            this.pipeName = pipeName;
            this.pipeSecurity = pipeSecurity;
        }

        public void Start()
        {
            new Thread(this.ListenSync) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A failure to create or connect a pipe instance is reported through Error and ends
        /// listening; Mono aborts the thread at exit, which is no error.
        /// </summary>
        private void ListenSync()
        {
            try {
                while (true) {
                    var pipe = new NamedPipeServerStream(this.pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, this.pipeSecurity);
                    pipe.WaitForConnection();
                    var connection = new NamedPipeConnection<T, T>(Interlocked.Increment(ref this.lastConnectionId), pipe);
                    connection.ReceiveMessage += (conn, message) => this.ClientMessage?.Invoke(conn, message);
                    connection.Disconnected += conn => this.ClientDisconnected?.Invoke(conn);
                    this.ClientConnected?.Invoke(connection);
                    connection.Open();
                }
            } catch (Exception e) when (!(e is ThreadAbortException)) {
                this.Error?.Invoke(e);
            }
        }
    }
}
