using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BRARERIX.Helper
{
    /// <summary>
    /// Nested timing sections: each thread keeps a stack of its open sections, with the time
    /// each was started.
    /// </summary>
    public static class InStackProfiler
    {
        [ThreadStatic]
        private static Stack<KeyValuePair<string, long>> _open;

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
            _open.Pop();
        }
    }
}
