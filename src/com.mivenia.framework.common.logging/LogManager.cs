/*
 * Each logger writes one trace line per message, led by the level and the full name of the type it
 * was made for; the format variants first format with the invariant culture. A tracer logs Enter
 * with the caller's method name at Info level when it is created and Leave when it is disposed, so
 * a using block around a method body frames that method's log lines.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace com.mivenia.framework.common.logging
{
    /// <summary>
    /// Hands out loggers that write to the trace listeners, and tracers that log
    /// entering and leaving a method.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new TraceLog(type.FullName);
        }

        /// <summary>
        /// Logs entering the calling method now and leaving it when disposed.
        /// </summary>
        public static IDisposable GetTracer(ILog log)
        {
            // Frame 1 is the method that called GetTracer, not GetTracer itself.
            return new Tracer(log, new StackFrame(1).GetMethod().Name);
        }

        private class TraceLog : ILog
        {
            private readonly string name;

            public TraceLog(string name)
            {
                this.name = name;
            }

            public void Error(string message) { write("ERROR", message); }
            public void ErrorFormat(string format, params object[] args) { write("ERROR", string.Format(CultureInfo.InvariantCulture, format, args)); }
            public void Warn(string message) { write("WARN", message); }
            public void WarnFormat(string format, params object[] args) { write("WARN", string.Format(CultureInfo.InvariantCulture, format, args)); }
            public void Info(string message) { write("INFO", message); }
            public void InfoFormat(string format, params object[] args) { write("INFO", string.Format(CultureInfo.InvariantCulture, format, args)); }

            private void write(string level, string message)
            {
                // For a logger of type A.B, Warn("x") writes the line WARN A.B: x.
                Trace.WriteLine(level + " " + name + ": " + message);
            }
        }

        private class Tracer : IDisposable
        {
            private readonly ILog log;
            private readonly string method;

            public Tracer(ILog log, string method)
            {
                this.log = log;
                this.method = method;
                log.Info("Enter " + method);
            }

            /// <summary>
            /// Nothing is released here; Dispose only writes the Leave line.
            /// </summary>
            public void Dispose()
            {
                log.Info("Leave " + method);
            }
        }
    }
}
