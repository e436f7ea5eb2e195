namespace Nokia.Omsi.Internal.Messaging
{
    using System.Collections.Generic;
    using System.Linq;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Internal.Utils;

    /// <summary>
    /// A connection as the module reports it.
    /// </summary>
    internal sealed class ConnectionDTO
    {
        internal ConnectionDTO(string id, bool connected, string description)
        {
            this.Id = id;
            this.Connected = connected;
            this.Description = description;
        }

        internal string Id { get; private set; }

        internal bool Connected { get; private set; }

        internal string Description { get; private set; }
    }

    /// <summary>
    /// Keeps the connections that the module has reported, in the order it reported them.
    /// </summary>
    internal sealed class ConnectionManager
    {
        private readonly List<Connection> connections = new List<Connection>();
        private readonly ThreadSafeTracer tracer;

        internal ConnectionManager(ThreadSafeTracer tracer)
        {
            this.tracer = tracer;
        }

        /// <summary>
        /// Replaces all known connections.
        /// </summary>
        internal void ResetConnections(ConnectionDTO[] connectionDTOs)
        {
            lock (this.connections)
            {
                this.connections.Clear();
                this.connections.AddRange(connectionDTOs.Select(dto => new Connection(dto.Id, dto.Connected, dto.Description)));
            }
        }

        internal IList<Connection> GetConnections()
        {
            lock (this.connections)
            {
                return new List<Connection>(this.connections);
            }
        }

        /// <summary>
        /// Updates the status of a known connection, or adds a new one.
        /// </summary>
        internal void UpdateStatus(ConnectionDTO connectionDTO)
        {
            Connection connection = new Connection(connectionDTO.Id, connectionDTO.Connected, connectionDTO.Description);
            lock (this.connections)
            {
                int index = this.connections.FindIndex(known => known.Id == connectionDTO.Id);
                if (index < 0)
                {
                    this.connections.Add(connection);
                }
                else
                {
                    this.connections[index] = connection;
                }
            }

            this.tracer.TraceVerbose("Connection status updated: {0}", connection);
        }

        /// <summary>
        /// Gets the connection with that id, or null.
        /// </summary>
        internal Connection GetConnection(string id)
        {
            lock (this.connections)
            {
                return this.connections.FirstOrDefault(connection => connection.Id == id);
            }
        }
    }
}
