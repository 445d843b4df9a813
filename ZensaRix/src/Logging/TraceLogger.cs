/*
 * Adapts the logging base class to a .NET TraceSource. Each categorised message is mapped to a
 * trace event level, stamped with the local time and flushed at once. Plain messages go out as
 * information with no timestamp.
 */
using System;
using System.Diagnostics;
using Yummy.Logging;

namespace ZensaRix.Logging
{
    public class TraceLogger : VirtualLogger
    {
        private readonly TraceSource trace;

        public TraceLogger(TraceSource trace) : base()
        {
            this.trace = trace;
        }

        protected override void writeOut(Category category, string format, params object[] args)
        {
            TraceEventType t;

            // Debug maps to Verbose and Exception to Error, and any category not listed falls back
            // to Information.
            switch (category)
            {
                case Category.Debug:
                    {
                        t = TraceEventType.Verbose;
                        break;
                    }
                case Category.Exception:
                    {
                        t = TraceEventType.Error;
                        break;
                    }
                case Category.Warn:
                    {
                        t = TraceEventType.Warning;
                        break;
                    }
                case Category.Info: 
                    {
                        t = TraceEventType.Information;
                        break;
                    }
                default:
                    {
                        t = TraceEventType.Information;
                        break;
                    }
            }

            // The interpolated string is built first, so the timestamp is already text and only
            // the caller's placeholders are left for string.Format to fill from args.
            trace.TraceEvent(t, 0, string.Format($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {format}", args));
            trace.Flush();
        }

        protected override void writeOut(string messageToLog)
        {
            trace.TraceInformation(messageToLog);
        }
    }
}
