namespace Nokia.Omsi
{
    using System;

    /// <summary>
    /// Thrown when a message could not be sent to the module.
    /// </summary>
    [Serializable]
    public class CommunicationException : Exception
    {
        public CommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown when no firmware update information is found for a phone.
    /// </summary>
    [Serializable]
    public class FirmwareNotFoundException : Exception
    {
        public FirmwareNotFoundException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A failure that the module reports for an action.
    /// </summary>
    [Serializable]
    public class ActionFailed : Exception
    {
        public ActionFailed(int resultCode, string description)
            : base(description)
        {
            this.ResultCode = resultCode;
        }

        /// <summary>
        /// Gets the result code that the module gave.
        /// </summary>
        public int ResultCode { get; private set; }

        public override string ToString()
        {
            return string.Format("Result code:{0} Description:{1}", this.ResultCode, this.Message);
        }
    }
}
