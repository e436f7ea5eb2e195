namespace Nokia.Omsi
{
    using System;
    using Nokia.Omsi.Data;

    /// <summary>
    /// The data of a progress event.
    /// </summary>
    public sealed class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(ProgressReport progressReport)
        {
            this.ProgressReport = progressReport;
        }

        /// <summary>
        /// Gets the progress report.
        /// </summary>
        public ProgressReport ProgressReport { get; private set; }

        public override string ToString()
        {
            return this.ProgressReport.ToString();
        }
    }

    /// <summary>
    /// The data of a user interaction event; the handler answers it by setting
    /// <see cref="ChoiceIdResult"/> and, for text choices, <see cref="TextResult"/>.
    /// </summary>
    public sealed class UserInteractionEventArgs : EventArgs
    {
        public UserInteractionEventArgs(UserInteraction userInteraction)
        {
            this.UserInteraction = userInteraction;
        }

        /// <summary>
        /// Gets the user interaction request.
        /// </summary>
        public UserInteraction UserInteraction { get; private set; }

        /// <summary>
        /// Gets or sets the chosen answer.
        /// </summary>
        public int ChoiceIdResult { get; set; }

        /// <summary>
        /// Gets or sets the text answer.
        /// </summary>
        public string TextResult { get; set; }
    }

    /// <summary>
    /// The data of a phone connected event.
    /// </summary>
    public sealed class PhoneConnectedEventArgs : EventArgs
    {
        public PhoneConnectedEventArgs(Connection connection)
        {
            this.Connection = connection;
        }

        /// <summary>
        /// Gets the connection whose status changed.
        /// </summary>
        public Connection Connection { get; private set; }

        public override string ToString()
        {
            return this.Connection.ToString();
        }
    }
}
