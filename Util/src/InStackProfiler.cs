using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BRARERIX.Helper
{
    /// <summary>
    /// Nested timing sections: each thread keeps a stack of open sections, and the time of each
    /// closed section is added to its name's total.
    /// </summary>
    public static class InStackProfiler
    {
        [ThreadStatic]
        private static Stack<KeyValuePair<string, long>> _open;

        private static readonly Dictionary<string, long> _totals = new Dictionary<string, long>();

        public static void StartSection(string name)
        {
            if (_open == null)
                _open = new Stack<KeyValuePair<string, long>>();
            _open.Push(new KeyValuePair<string, long>(name, Stopwatch.GetTimestamp()));
        }

        public static void EndSection()
        {
            if (_open == null || _open.Count == 0)
                return;
            var section = _open.Pop();
            lock (_totals)
            {
                _totals.TryGetValue(section.Key, out long total);
                _totals[section.Key] = total + Stopwatch.GetTimestamp() - section.Value;
            }
        }

        /// <summary>
        /// The time spent in each section so far, in milliseconds.
        /// </summary>
        public static Dictionary<string, double> Totals
        {
            get
            {
                lock (_totals)
                {
                    var result = new Dictionary<string, double>();
                    foreach (var t in _totals)
                        result[t.Key] = t.Value * 1000.0 / Stopwatch.Frequency;
                    return result;
                }
            }
        }
    }
}
