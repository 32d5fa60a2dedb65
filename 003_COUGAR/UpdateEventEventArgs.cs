using System;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// Carries one progress report. All values are fixed at construction and exposed read-only, so
    /// one handler cannot alter what later handlers see.
    /// </summary>
    public class UpdateEventEventArgs : System.EventArgs
    {
        /// <summary>
        /// various status for update progress
        /// </summary>
        public enum UpdateStatus
        {
            /// <summary>
            /// The OK
            /// </summary>
            OK = 1,
            /// <summary>
            /// The failed
            /// </summary>
            Failed,
            /// <summary>
            /// The completed
            /// </summary>
            Completed
        }

        /// <summary>
        /// The _perc
        /// </summary>
        private int _perc;
        /// <summary>
        /// The _status
        /// </summary>
        private UpdateStatus _status;
        /// <summary>
        /// The _message
        /// </summary>
        private string _message;
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateEventEventArgs" /> class.
        /// </summary>
        /// <param name="percentage">The percentage.</param>
        /// <param name="status">The status.</param>
        /// <param name="message">The message.</param>
        public UpdateEventEventArgs(int percentage, UpdateStatus status, string message)
        {
            // Stored as given; nothing here limits the percentage to 0..100 or checks the message
            // for null.
            _perc = percentage;
            // UpdateStatus starts at 1, so a default zero value matches no named status.
            _status = status;
            _message = message;
        }
        /// <summary>
        /// Gets the percentage.
        /// </summary>
        /// <value>
        /// The percentage.
        /// </value>
        public int Percentage { get { return _perc; } }
        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public UpdateStatus Status { get { return _status; } }
        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get { return _message; } }
    }
}
