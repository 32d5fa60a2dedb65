using System;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes
{
    public class Helper
    {
        /// <summary>
        /// Collects the messages of an exception and all its inner exceptions.
        /// </summary>
        /// <param name="exception">The outermost exception</param>
        /// <returns>The messages, separated by new lines</returns>
        public static string GetInnerErrors(Exception exception)
        {
            // A null exception gives "". Empty messages are skipped. Outer "A" with inner "B"
            // gives "A\n\nB", because the first message ends with a newline and later ones start
            // with one.
            string errors = "";
            while (exception != null)
            {
                if (errors.Equals("") && !exception.Message.Equals(""))
                {
                    errors = exception.Message + "\n";
                }
                else if (!exception.Message.Equals(""))
                {
                    errors = errors + "\n" + exception.Message;
                }
                exception = exception.InnerException;
            }
            return errors;
        }
    }
}
