/*
 * Carries a progress percentage; the setter lets one instance be increased and raised again, which
 * is how uploads report cumulative progress up to 100.
 */
using System;

namespace Nokia.PCFramework.OviShareNet
{
    public class ProgressEventArgs : EventArgs
    {
        private float m_Percentage;

        public ProgressEventArgs(float Percentage)
        {
            m_Percentage = Percentage;
        }

        public float ProgressPercentage
        {
            get
            {
                return m_Percentage;
            }
            set
            {
                m_Percentage = value;
            }
        }
    }


}
