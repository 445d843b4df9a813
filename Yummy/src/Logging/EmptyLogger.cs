/*
 * Provides an ILoggerFacade in which every method has an empty body, so any log call made through
 * it is discarded without reading its arguments. It can be passed wherever the facade is required
 * and no output is wanted. It stores nothing, so its instances hold no state.
 */
namespace Yummy.Logging
{
    public class EmptyLogger : ILoggerFacade
    {
        public void Debug(string format, params object[] args)
        {
        }

        public void Error(Exception ex)
        {
        }

        public void Error(string format, params object[] args)
        {
        }

        public void Info(string format, params object[] args)
        {
        }

        public void Log(Category category, string format, params object[] args)
        {
        }

        public void Log(string message, Category category = Category.Info, Priority priority = Priority.None)
        {
        }

        public void LogError(Exception ex)
        {
        }

        public void LogError(string format, params object[] args)
        {
        }

        public void LogInfo(string format, params object[] args)
        {
        }

        public void LogWarning(string format, params object[] args)
        {
        }

        public void Warn(string format, params object[] args)
        {
        }
    }
}
