/*
 * The stopwatch starts in a field initializer, so timing begins at construction; Dispose stops it
 * and logs the description with the elapsed whole milliseconds.
 */
using System;
using System.Diagnostics;
using log4net;

namespace Eco.Common
{
    /// <summary>
    /// Logs how long the work between construction and Dispose took.
    /// </summary>
    public sealed class PerformanceLog : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(PerformanceLog));
        private readonly string _description;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public PerformanceLog(string description)
        {
            _description = description;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            // Written at debug level, so it shows only when that level is enabled.
            _log.DebugFormat("{0} in {1} ms", _description, _stopwatch.ElapsedMilliseconds);
        }
    }
}
