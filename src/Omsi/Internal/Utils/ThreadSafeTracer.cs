/*
 * Wraps one TraceSource and serializes every trace call on a private lock, tagging each event with
 * the id given at construction. The information, verbose and exception methods each map to one
 * TraceEventType.
 */
namespace Nokia.Omsi.Internal.Utils
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A trace source that can be used from many threads at once.
    /// </summary>
    internal sealed class ThreadSafeTracer
    {
        private readonly object traceLock = new object();
        private readonly TraceSource traceSource;
        private readonly int traceId;

        internal ThreadSafeTracer(string sourceName, SourceLevels sourceLevels, int traceId)
        {
            this.traceSource = new TraceSource(sourceName, sourceLevels);
            this.traceId = traceId;
        }

        internal void TraceInformation(string format, params object[] args)
        {
            this.Trace(TraceEventType.Information, format, args);
        }

        internal void TraceVerbose(string format, params object[] args)
        {
            this.Trace(TraceEventType.Verbose, format, args);
        }

        internal void TraceException(Exception exception)
        {
            // Passing the exception as the only argument of "{0}" keeps braces in its message from
            // being read as format items.
            this.Trace(TraceEventType.Error, "{0}", new object[] { exception });
        }

        private void Trace(TraceEventType eventType, string format, object[] args)
        {
            lock (this.traceLock)
            {
                // The source levels given to the constructor filter events; with Information,
                // Verbose events are dropped.
                this.traceSource.TraceEvent(eventType, this.traceId, format, args);
            }
        }
    }
}
