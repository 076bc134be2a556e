/*
 * The two calls that conversion code logs through.
 */
namespace Abbyy.Infrastructure.Logging
{
    public interface ILog
    {
        void WriteInformation(string message);

        /// <summary>
        /// The message is built from a composite format string and its args.
        /// </summary>
        void WriteWarning(string format, params object[] args);
    }
}
