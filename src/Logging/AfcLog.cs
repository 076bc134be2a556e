namespace Abbyy.Infrastructure.Logging {
    using ABBYY.FlexiCapture;

    /// <summary>
    /// Implements a simple object for logging debug information
    /// </summary>
    internal class AfcLog : Log {
        #region private variables

        /// <summary>
        /// Callback interface for processing messages
        /// </summary>
        private IProcessingCallback _callback;

        /// <summary>
        /// Dedicated lock object so callers outside this class cannot lock the same instance and
        /// block or interleave reporting.
        /// </summary>
        private object _callbackLock = new object();

        #endregion

        #region constructors

        /// <summary>
        /// Initiates a new instance of this class
        /// </summary>
        /// <param name="callback">Callback interface for processing messages</param>
        public AfcLog(IProcessingCallback callback) {
            this._callback = callback;
        }

        #endregion

        #region protected methods
                
        /// <summary>
        /// Writes to log a given log message
        /// </summary>
        /// <param name="type">Log level</param>
        /// <param name="message">Log message</param>
        protected override void Write(Log.MessageType type, string message) {
            // Serializes all reports so concurrent writers cannot interleave calls on the shared
            // callback.
            lock (this._callbackLock) {
                switch (type) {
                    // Critical shares the error channel because the callback has no more severe
                    // report method.
                    case MessageType.Error:
                    case MessageType.Critical:
                        this._callback.ReportError(message);
                        break;
                    case MessageType.Warning:
                        this._callback.ReportWarning(message);
                        break;
                    // Info, debug and verbose all go to plain messages. Any message type not
                    // listed here is silently dropped.
                    case MessageType.Info:
                    case MessageType.Debug:
                    case MessageType.Verbose:
                        this._callback.ReportMessage(message);
                        break;
                }
            }
        }
        #endregion
    }
}
