/*
 * Keeps Connection objects in a ConcurrentDictionary keyed by their Id, which the server uses to
 * find the Connection for each pipe event.
 */
using MoltenCoreDotnet.NamedPipeWrapper;
using System;
using System.Collections.Concurrent;

namespace MoltenCoreDotnet.Gengar
{
    public class ConnectionManager
    {
        private ConcurrentDictionary<int, Connection> idToConnMap = new ConcurrentDictionary<int, Connection>();

        /// <summary>
        /// Returns null when no connection has that id.
        /// </summary>
        public Connection GetConnection(int id)
        {
            Connection c;
            idToConnMap.TryGetValue(id, out c);
            return c;
        }

        public void AddConnection(Connection connection)
        {
            // The first connection added for an id is kept; a second with the same id is logged
            // and dropped, so callers check GetConnection to see which one is stored.
            if (! idToConnMap.TryAdd(connection.Id, connection)) {
                Console.WriteLine("[Gengar.Server.Error] Try add idToConnMap failed, this connection has already existed, connection id is [{0}]", connection.Id);
                return;
            }
            Console.WriteLine("[Gengar.Server.Info] Connection [{0}] added into ConnectionManager", connection.Id);
        }

        /// <summary>
        /// Returns null, after logging, when the id is unknown.
        /// </summary>
        public Connection DeleteConnection(int id)
        {
            Connection conn;
            if (! idToConnMap.TryRemove(id, out conn)) {
                Console.WriteLine("[Gengar.Server.Error] There is not such connection id [{0}]", id);
                return null;
            }
            return conn;
        }
    }
}
