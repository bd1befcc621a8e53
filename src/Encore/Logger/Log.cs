using System;

namespace Encore.Logger
{
    /// <summary>
    /// Error log for the containers: each entry goes to standard error.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Writes the source type, the message and the exception to standard error.
        /// </summary>
        public static void LogError(string message, Exception ex, Type source)
        {
            Console.Error.WriteLine("ERROR [{0}] {1}: {2}", source, message, ex);
        }
    }
}
