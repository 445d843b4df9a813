/*
 * Turns each logging call into one line of timestamp, category and message separated by vertical
 * bars and hands it to an overridable writeOut that does nothing here, so a subclass decides where
 * lines go. The Log, LogError, LogInfo, LogWarning, Error, Warn, Info and Debug methods all funnel
 * into the formatting writeOut.
 */
using System;

namespace Yummy.Logging
{
    public class VirtualLogger : ILoggerFacade
    {
        public VirtualLogger()
        {

        }

        protected virtual void writeOut(string messageToLog)
        {
        }

        protected virtual void writeOut(Category category, string format, params object[] args)
        {
            // string.Format runs only when arguments are supplied, so a plain message containing
            // braces is written literally instead of raising FormatException.
            string message = args != null && args.Length > 0 ? string.Format(format, args) : format;
            writeOut($"{DateTimeOffset.Now}|{category}|{message}");
        }

        /// <summary>
        /// The priority argument is accepted but not used.
        /// </summary>
        public void Log(string message, Category category = Category.Info, Priority priority = Priority.None)
        {
            writeOut(category, message);
        }

        public void Log(Category category, string format, params object[] args)
        {
            writeOut(category, format, args);
        }

        public void LogError(Exception ex)
        {
            // The exception fills the second placeholder through its ToString, which includes its
            // message and stack trace.
            Log(Category.Exception, "{0}: {1}", ex.GetType().FullName, ex);
        }

        public void LogError(string format, params object[] args)
        {
            Log(Category.Exception, format, args);
        }

        public void LogInfo(string format, params object[] args)
        {
            Log(Category.Info, format, args);
        }

        public void LogWarning(string format, params object[] args)
        {
            Log(Category.Warn, format, args);
        }

        public void Error(Exception ex)
        {
            Log(Category.Exception, "{0}: {1}", ex.GetType().FullName, ex);
        }

        public void Error(string format, params object[] args)
        {
            Log(Category.Exception, format, args);
        }

        public void Warn(string format, params object[] args)
        {
            Log(Category.Warn, format, args);
        }

        public void Info(string format, params object[] args)
        {
            Log(Category.Info, format, args);
        }

        public void Debug(string format, params object[] args)
        {
            Log(Category.Debug, format, args);
        }
    }
}
