namespace Galsatix.WebDAV.Common
{
	/// <summary>
	/// This class provides logging entry points. Messages are currently discarded.
	/// </summary>
	internal class LoggerUtil
	{
        /// <summary>
        /// Logs a debug message (currently discarded).
        /// </summary>
        /// <param name="message"></param>
        public static void LogDebug(string message)
        {
        }

        /// <summary>
        /// Logs an error message (currently discarded).
        /// </summary>
        /// <param name="message"></param>
        public static void LogError(string message)
        {
        }
    }
}
