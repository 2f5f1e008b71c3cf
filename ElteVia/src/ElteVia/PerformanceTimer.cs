/*
 * Starts a stopwatch on construction and stops it on Dispose, so wrapping code in a using block
 * times it; the label is stored with it.
 */
using System;
using System.Diagnostics;

namespace ElteVia
{
    public class PerformanceTimer : IDisposable
    {
        private string Name;
        private Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        public PerformanceTimer(string Label)
        {
            stopwatch.Start();
            this.Name = Label;
        }

        public void Dispose()
        {
            stopwatch.Stop();
        }
    }
}
