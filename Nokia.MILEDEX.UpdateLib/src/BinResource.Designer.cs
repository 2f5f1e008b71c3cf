using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Strongly-typed resource class for looking up binary resources
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [DebuggerNonUserCode]
    internal class BinResource
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal BinResource()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("Nokia.MILEDEX.UpdateLib.BinResource", typeof(BinResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Public key used to verify signed XML files
        /// </summary>
        internal static byte[] XMLSignPubKey
        {
            get
            {
                object obj = ResourceManager.GetObject("XMLSignPubKey", resourceCulture);
                return (byte[])obj;
            }
        }
    }
}
