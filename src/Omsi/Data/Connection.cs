namespace Nokia.Omsi.Data
{
    /// <summary>
    /// A connection of the module to a phone.
    /// </summary>
    public sealed class Connection
    {
        internal Connection(string id, bool isConnected, string description)
        {
            this.Id = id;
            this.IsConnected = isConnected;
            this.Description = description;
        }

        /// <summary>
        /// Gets the connection id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a phone is connected.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Gets the connection description.
        /// </summary>
        public string Description { get; private set; }

        public override string ToString()
        {
            return string.Format("Connection Id:{0} Connected:{1} Description:{2}", this.Id, this.IsConnected, this.Description);
        }
    }

    /// <summary>
    /// Identifies a phone.
    /// </summary>
    public sealed class PhoneIdentifier
    {
        public PhoneIdentifier(string imei, string esn, string meid)
        {
            this.ImeiNumber = imei;
            this.EsnNumber = esn;
            this.MeId = meid;
        }

        public string ImeiNumber { get; private set; }

        public string EsnNumber { get; private set; }

        public string MeId { get; private set; }

        public override string ToString()
        {
            return string.Format("IMEI:{0} ESN:{1} MEID:{2}", this.ImeiNumber, this.EsnNumber, this.MeId);
        }
    }

    /// <summary>
    /// The proxy that the module uses.
    /// </summary>
    public sealed class ProxySettings
    {
        public string Address { get; set; }

        public string AutoConfigScript { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }
    }
}
