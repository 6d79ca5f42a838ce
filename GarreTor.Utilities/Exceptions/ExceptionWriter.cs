using System;
using System.Text;

namespace GarreTor.Utilities.Exceptions
{
    public static class ExceptionWriter
    {
        /// <summary>
        /// The type, message and stack trace of an exception and of each of its inner exceptions.
        /// </summary>
        public static string GetCompleteInnerStackTrace(Exception ex)
        {
            var text = new StringBuilder();
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                text.AppendLine(current.GetType().FullName + ": " + current.Message);
                text.AppendLine(current.StackTrace);
            }
            return text.ToString();
        }
    }
}
