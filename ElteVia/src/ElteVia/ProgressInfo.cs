/*
 * Holds a progress count and a total as plain settable integers; neither is checked, so a caller
 * dividing Progress by Total must handle a zero total.
 */
using System;

namespace ElteVia
{
    public class ProgressInfo
    {
        private int _iProgress;
        private int _iTotal;

        public ProgressInfo(int iProgress, int iTotal)
        {
            _iProgress = iProgress;
            _iTotal = iTotal;
        }

        public int Progress
        {
            get { return _iProgress; }
            set { _iProgress = value; }
        }

        public int Total
        {
            get { return _iTotal; }
            set { _iTotal = value; }
        }
    }
}
