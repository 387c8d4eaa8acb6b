// Stand-in for the Microsoft.AspNet.WebApi.Tracing package (not served here):
// config.EnableSystemDiagnosticsTracing() and a SystemDiagnosticsTraceWriter writing to System.Diagnostics.Trace.
using System;
using System.Net.Http;
using System.Web.Http.Tracing;

namespace System.Web.Http.Tracing
{
    public class SystemDiagnosticsTraceWriter : ITraceWriter
    {
        public TraceLevel MinimumLevel { get; set; } = TraceLevel.Info;

        public void Trace(HttpRequestMessage request, string category, TraceLevel level, Action<TraceRecord> traceAction)
        {
            if (traceAction == null || level == TraceLevel.Off || level < MinimumLevel) return;
            var record = new TraceRecord(request, category, level);
            traceAction(record);
            var text = Format(record);
            if (level >= TraceLevel.Error) Diagnostics.Trace.TraceError(text);
            else if (level == TraceLevel.Warn) Diagnostics.Trace.TraceWarning(text);
            else Diagnostics.Trace.TraceInformation(text);
        }

        /// <summary>
        /// Writes only the level, category, operator.operation, message and exception, whereas the
        /// package's writer also writes the record's kind and request id.
        /// </summary>
        public virtual string Format(TraceRecord r)
        {
            var op = string.IsNullOrEmpty(r.Operator) && string.IsNullOrEmpty(r.Operation) ? "" : $"{r.Operator}.{r.Operation} ";
            var msg = r.Exception != null ? $"{r.Message} {r.Exception}".Trim() : r.Message;
            return $"[{r.Level}] {r.Category}: {op}{msg}";
        }
    }
}

namespace System.Web.Http
{
    public static class SystemDiagnosticsTracingExtensions
    {
        public static SystemDiagnosticsTraceWriter EnableSystemDiagnosticsTracing(this HttpConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            var writer = new SystemDiagnosticsTraceWriter();
            configuration.Services.Replace(typeof(ITraceWriter), writer);
            return writer;
        }
    }
}
