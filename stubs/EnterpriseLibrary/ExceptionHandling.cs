// Stand-in for Microsoft Enterprise Library Exception Handling and Common configuration: the
// handler interface and the attributes that name a custom handler's configuration type.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public interface IExceptionHandler
    {
        Exception HandleException(Exception exception, Guid handlingInstanceId);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration
{
    /// <summary>
    /// Configuration data of a custom exception handler.
    /// </summary>
    public class CustomHandlerData
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; private set; }
    }
}
