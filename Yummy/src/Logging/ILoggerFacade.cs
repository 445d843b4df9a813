/*
 * Declares a logging facade whose message overload defaults to the Info category and None
 * priority, with format-and-args helpers for each level plus exception overloads. The LogError and
 * Error, LogWarning and Warn, and LogInfo and Info pairs have overlapping signatures.
 */
using System;

namespace Yummy.Logging
{
    public interface ILoggerFacade
    {
        void Log(string message, Category category = Category.Info, Priority priority = Priority.None);

        void Log(Category category, string format, params object[] args);

        void LogInfo(string format, params object[] args);

        void LogWarning(string format, params object[] args);

        void LogError(string format, params object[] args);

        void LogError(Exception ex);

        void Error(Exception ex);
        void Error(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Info(string format, params object[] args);

        void Debug(string format, params object[] args);

    }
}
