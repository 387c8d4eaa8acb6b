// Stand-in for the Elmah and Elmah.Contrib.WebApi packages (not served here): an in-process,
// bounded error log fed by ErrorSignal.Raise and by a Web API IExceptionLogger, echoed to Trace.TraceError.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;

namespace Elmah
{
    public sealed class ErrorLogEntry
    {
        public ErrorLogEntry(Exception e)
        {
            Time = DateTime.UtcNow;
            Type = e.GetType().FullName;
            Message = e.Message;
            Detail = e.ToString();
        }
        public DateTime Time { get; }
        public string Type { get; }
        public string Message { get; }
        public string Detail { get; }
    }

    /// <summary>Static, thread-safe, bounded (most recent <see cref="Capacity"/>) error log.</summary>
    public static class ErrorLog
    {
        public const int Capacity = 200;
        private static readonly LinkedList<ErrorLogEntry> entries = new LinkedList<ErrorLogEntry>();
        private static readonly object gate = new object();

        public static ErrorLogEntry Log(Exception e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            var entry = new ErrorLogEntry(e);
            lock (gate)
            {
                entries.AddLast(entry);
                while (entries.Count > Capacity) entries.RemoveFirst();
            }
            Trace.TraceError("[{0:o}] {1}", entry.Time, entry.Detail);
            return entry;
        }

        /// <summary>Snapshot of the logged entries, oldest first.</summary>
        public static IReadOnlyList<ErrorLogEntry> Entries
        {
            get { lock (gate) return new List<ErrorLogEntry>(entries).AsReadOnly(); }
        }

        public static void Clear() { lock (gate) entries.Clear(); }
    }

    public sealed class ErrorSignal
    {
        private ErrorSignal() { }
        private static readonly ErrorSignal instance = new ErrorSignal();

        /// <summary>Works with or without an HttpContext (the log is process-wide).</summary>
        public static ErrorSignal FromCurrentContext() => FromContext(HttpContext.Current);

        public static ErrorSignal FromContext(HttpContext context) => instance;

        public void Raise(Exception e) => ErrorLog.Log(e);
    }
}

namespace Elmah.Contrib.WebApi
{
    using System.Web.Http.ExceptionHandling;

    public class ElmahExceptionLogger : ExceptionLogger
    {
        public ElmahExceptionLogger() { }

        public override void Log(ExceptionLoggerContext context)
        {
            if (context?.Exception != null) ErrorLog.Log(context.Exception);
        }
    }
}
