namespace Abbyy.Infrastructure.Logging
{
    /// <summary>
    /// Turns each log call into a message of one type, which the derived class writes.
    /// </summary>
    public abstract class Log : ILog
    {
        public enum MessageType
        {
            Error,
            Critical,
            Warning,
            Info,
            Debug,
            Verbose
        }

        public void WriteInformation(string message)
        {
            Write(MessageType.Info, message);
        }

        public void WriteWarning(string format, params object[] args)
        {
            Write(MessageType.Warning, string.Format(format, args));
        }

        protected abstract void Write(MessageType type, string message);
    }
}
