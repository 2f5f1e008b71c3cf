/*
 * Packages the outcome of a suggestion-list request: the string list, plus the error, cancel flag
 * and user state kept by the base class.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos.NPSearchLib
{
    public class GetSuggestionListCompletedEventArgs : AsyncCompletedEventArgs
    {
        private List<string> _result;
        public GetSuggestionListCompletedEventArgs(List<string> result, Exception e, bool canceled, Object state)
            : base(e, canceled, state)
        {
            _result = result;
        }

        /// <summary>
        /// Returns the stored list itself, without first checking Error or Cancelled.
        /// </summary>
        public List<string> Result { get { return _result; } }
    }
}
