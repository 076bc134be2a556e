namespace Abbyy.Infrastructure.Logging
{
    /// <summary>
    /// A log that drops every message.
    /// </summary>
    public class NoneLog : Log
    {
        protected override void Write(MessageType type, string message)
        {
        }
    }
}
