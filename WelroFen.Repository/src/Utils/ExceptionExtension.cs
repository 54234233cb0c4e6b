using System;

namespace WelroFen.Repository.Utils
{
    /// <summary>
    /// Extension to concat exceptions messages
    /// </summary>
    public static class ExceptionExtension
    {
        /// <summary>
        /// Get total exception message. Concat this and inners exceptions messages.
        /// </summary>
        /// <param name="source">Exception for catch exceptions messages.</param>
        public static string GetCompleteExceptionMessage(this Exception source)
        {
            string message = string.Empty;

            Action<Exception> concat = null;

            // Recursive lambda walks the InnerException chain; it must be declared as null first
            // so it can call itself.
            concat = e =>
            {
                if (e != null)
                {
                    // Generic wrapper sentences are stripped so only the useful text of each level
                    // remains, one level per line.
                    message += (message != string.Empty ? "\n" : "") + e.Message
                               .Replace("An error occurred while executing the command definition.", "")
                               .Replace("See the inner exception for details.", "")
                               .TrimEnd();
                    concat(e.InnerException);
                }
            };

            concat(source);
            return message;
        }

    }
}
