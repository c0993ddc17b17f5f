/*
 * Debug timers keyed by an integer id, held in one static dictionary shared by all callers. Start
 * creates a stopwatch for the id, or resets the existing one. TimeCheck reads the elapsed seconds
 * and then either drops the timer or lets it keep running.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace TalvoNo.Utility
{
    class DebugTimeWatch
    {
        private static Dictionary<int, Stopwatch> stopwatchDictionary = new Dictionary<int,Stopwatch>();

        public static void Start(int id)
        {
            Stopwatch sw;
            if (stopwatchDictionary.ContainsKey(id))
            {
                sw = stopwatchDictionary[id];
                sw.Reset();
            }
            else
            {
                sw = new Stopwatch();
                stopwatchDictionary.Add(id, sw);
            }
            sw.Start();
        }

        public static double TimeCheck(int id, bool end)
        {
            if (!stopwatchDictionary.ContainsKey(id))
            {
                // Returns -1 when Start was never called for this id or the timer was already
                // ended.
                return -1;
            }
            Stopwatch sw = stopwatchDictionary[id];
            sw.Stop();
            double sz = (double)sw.ElapsedTicks / (double)Stopwatch.Frequency;

            if (end)
            {
                stopwatchDictionary.Remove(id);
            }
            else
            {
                sw.Start();
            }
            return sz;
        }
    }
}
