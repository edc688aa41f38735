using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace RPA.ManagedBA
{
    /// <summary>
    /// Writes the BA's lines into the Burn log. CustomBA hands over the engine before it builds the
    /// Model, so the Model's constructor can already log; with no engine the lines are dropped.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Gets or sets the engine whose log receives the lines.
        /// </summary>
        public static Engine Engine
        {
            get;
            set;
        }

        /// <summary>
        /// Logs a line at the standard level. A line with no arguments is written as it is, so
        /// braces in it are kept.
        /// </summary>
        public static void Info(string format, params object[] args)
        {
            Log(LogLevel.Standard, args.Length == 0 ? format : String.Format(format, args));
        }

        /// <summary>
        /// Logs a line and the exception that caused it at the error level.
        /// </summary>
        public static void Error(Exception exception, string message)
        {
            Log(LogLevel.Error, String.Format("{0}: {1}", message, exception));
        }

        private static void Log(LogLevel level, string message)
        {
            var engine = Engine;
            if (engine != null)
            {
                engine.Log(level, message);
            }
        }
    }
}
