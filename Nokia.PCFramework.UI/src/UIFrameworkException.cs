using System;

namespace Nokia.PCFramework.UI
{
    /// <summary>
    /// Wraps a failure inside the UI framework (for example a style that cannot be applied).
    /// </summary>
    public class UIFrameworkException : Exception
    {
        public UIFrameworkException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
