using System.Diagnostics;

namespace Alsaren.Infrastructure.Times
{
    /// <summary>
    /// Starts timing when created; TotalMilliSeconds is the time elapsed since then.
    /// </summary>
    public class CpuClock
    {
        private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();

        public double TotalMilliSeconds
        {
            get { return m_stopwatch.Elapsed.TotalMilliseconds; }
        }
    }
}
