/*
 * The application's log. Initialize hands it the callback that writes a line to the engine's log
 * and the prefix put before each line; WriteLine writes at the standard level, WriteException at
 * the error level. Before Initialize, lines go to the trace listeners.
 */
using System.Diagnostics;

namespace System
{
    /// <summary>
    /// Log levels of the log callback; the values are those of the engine's LogLevel.
    /// </summary>
    public enum LogLevel
    {
        None,
        Standard,
        Verbose,
        Debug,
        Error
    }
}

namespace Intel
{
    using System;

    public static class Log
    {
        private static Action<string, LogLevel> _Callback;
        private static string _Prefix;

        public static void Initialize(Action<string, LogLevel> callback, string prefix)
        {
            _Callback = callback;
            _Prefix = prefix;
        }

        public static void WriteLine(string format, params object[] args)
        {
            Write(LogLevel.Standard, format, args);
        }

        public static void WriteException(Exception exception)
        {
            Write(LogLevel.Error, "{0}", new object[] { exception });
        }

        public static void WriteException(string format, params object[] args)
        {
            Write(LogLevel.Error, format, args);
        }

        private static void Write(LogLevel level, string format, object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : String.Format(format, args);

            if (!String.IsNullOrEmpty(_Prefix))
            {
                message = _Prefix + " " + message;
            }

            if (_Callback != null)
            {
                _Callback(message, level);
            }
            else
            {
                Trace.WriteLine(message);
            }
        }
    }
}
