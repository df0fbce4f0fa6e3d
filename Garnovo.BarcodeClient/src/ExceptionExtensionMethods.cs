/*
 * Flattens an exception and its chain of inner exceptions into one display string, one message per
 * line, and turns a null exception into an empty string.
 */
using System;
using System.Text;

namespace Garnovo.BarcodeClient
{
    public static class ExceptionExtensionMethods
    {
        // static methods

        public static string FormatForMessage(this Exception exception)
        {
            if (exception != null)
            {
                StringBuilder text = new StringBuilder(exception.Message);
                BuildInnerExceptionText(exception, text);
                return text.ToString();
            }
            else return String.Empty;
        }

        // private methods

        private static void BuildInnerExceptionText(this Exception ex, StringBuilder text)
        {
            if (ex.InnerException != null)
            {
                // An inner message is appended unless it repeats the outer message and also ends
                // the chain. So outer 'A' with inner 'A' gives just 'A', while 'A' → 'A' → 'B'
                // gives three lines: A, A, B.
                if (ex.InnerException.Message != ex.Message || ex.InnerException.InnerException != null)
                {
                    text.AppendLine();
                    text.AppendLine(ex.InnerException.Message);

                    BuildInnerExceptionText(ex.InnerException, text);
                }
            }
        }
    }
}
