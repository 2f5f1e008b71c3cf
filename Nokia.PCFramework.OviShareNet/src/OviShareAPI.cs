/*
 * Declares the handler signature used to report upload progress percentages.
 */
using System;


namespace Nokia.PCFramework.OviShareNet
{
    public delegate void OnProgressEventDelegate(Object objEvent, ProgressEventArgs e);

}
