/*
 * Adapts a Microsoft.Extensions.Logging ILogger to the ILoggerFacade interface by forwarding each
 * facade call to the matching level method on one wrapped logger. Format strings and argument
 * arrays are passed on unchanged, so they are read as message templates whose placeholders are
 * filled from args in order. The category-based Log overloads pick the level with a switch.
 * Several method pairs (Info/LogInfo, Warn/LogWarning, Error/LogError) log the same way.
 */
using Microsoft.Extensions.Logging;

namespace Yummy.Logging
{

    public class DotnetLogger : ILoggerFacade
    {
        /// <summary>
        /// The wrapped logger is set once by the constructor, and every method writes through it.
        /// </summary>
        private ILogger log;
        public DotnetLogger(ILogger logger)
        {
            log = logger;
        }
        public void Debug(string format, params object[] args)
        {
            log.LogDebug(format, args);
        }

        /// <summary>
        /// The exception is attached to the entry, so its stack trace goes with the record, and its
        /// Message is used as the text.
        /// </summary>
        public void Error(Exception ex)
        {
            log.LogError(ex, ex.Message);
        }

        public void Error(string format, params object[] args)
        {
            log.LogError(format, args);
        }

        public void Info(string format, params object[] args)
        {
            log.LogInformation(format, args);
        }

        public void Warn(string format, params object[] args)
        {
            log.LogWarning(format, args);
        }

        /// <summary>
        /// Priority is accepted but not used, so only category picks the level. Exception maps to
        /// Error, and any category outside the four named ones falls back to Information.
        /// </summary>
        public void Log(string message, Category category = Category.Info, Priority priority = Priority.None)
        {
            switch (category)
            {
                case Category.Debug:
                    log.LogDebug(message); break;
                case Category.Exception:
                    log.LogError(message); break;
                case Category.Info:
                    log.LogInformation(message); break;
                case Category.Warn:
                    log.LogWarning(message); break;
                default:
                    log.LogInformation(message); break;
            }
        }

        public void Log(Category category, string format, params object[] args)
        {
            switch (category)
            {
                case Category.Debug:
                    log.LogDebug(format, args); break;
                case Category.Exception:
                    log.LogError(format, args); break;
                case Category.Info:
                    log.LogInformation(format, args); break;
                case Category.Warn:
                    log.LogWarning(format, args); break;
                default:
                    log.LogInformation(format, args); break;
            }
        }

        public void LogError(string format, params object[] args)
        {
            log.LogError(format, args);
        }

        /// <summary>
        /// Delegates to Error(Exception), so both exception overloads produce the same entry.
        /// </summary>
        public void LogError(Exception ex)
        {
            Error(ex);
        }

        public void LogInfo(string format, params object[] args)
        {
            log.LogInformation(format, args);
        }

        public void LogWarning(string format, params object[] args)
        {
            log.LogWarning(format, args);
        }
    }
}
