using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;

namespace EVLENO.Utility
{
    /// <summary>
    /// Writes the add-in's log through log4net, one logger per calling type. An operation's start
    /// returns a tick count that its end turns into the elapsed time.
    /// </summary>
    public static class LoggingHelper
    {
        public static void Log(Type type, string message)
        {
            LogManager.GetLogger(type).Info(message);
        }

        public static void LogDebug(Type type, string message)
        {
            LogManager.GetLogger(type).Debug(message);
        }

        public static void LogWarning(Type type, string message)
        {
            LogManager.GetLogger(type).Warn(message);
        }

        public static void LogError(Type type, string message)
        {
            LogManager.GetLogger(type).Error(message);
        }

        public static void LogException(Type type, Exception exception)
        {
            LogManager.GetLogger(type).Error(exception == null ? string.Empty : exception.Message, exception);
        }

        public static long LogOperationStart(Type type, string operationName = null)
        {
            LogManager.GetLogger(type).Debug("Start: " + operationName);
            return Stopwatch.GetTimestamp();
        }

        public static void LogOperationEnd(Type type, long operationStart, string operationName = null)
        {
            var elapsed = TimeSpan.FromSeconds((Stopwatch.GetTimestamp() - operationStart) / (double)Stopwatch.Frequency);
            LogManager.GetLogger(type).Debug(string.Format("End: {0} ({1} ms)", operationName, (long)elapsed.TotalMilliseconds));
        }

        /// <summary>
        /// Starts a usage record; the returned tick count goes to TelemeteryLogOperationEnd.
        /// </summary>
        public static long TelemeteryLogOperationStart()
        {
            return Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Logs one usage record: the operation, its elapsed time and the caller's properties and
        /// measurements. A null operation is logged as "Unknown".
        /// </summary>
        public static void TelemeteryLogOperationEnd(long operationStart, object operation, Dictionary<string, string> properties, Dictionary<string, double> metrics)
        {
            var elapsed = (Stopwatch.GetTimestamp() - operationStart) * 1000 / Stopwatch.Frequency;
            var values = (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)
                .Concat((metrics ?? new Dictionary<string, double>()).Select(m => m.Key + "=" + m.Value));
            LogManager.GetLogger(typeof(LoggingHelper)).Info(string.Format("Operation: {0} ({1} ms) {2}", operation ?? "Unknown", elapsed, string.Join("; ", values)));
        }
    }
}
