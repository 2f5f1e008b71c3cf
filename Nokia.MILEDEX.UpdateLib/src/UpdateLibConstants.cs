namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Defines publicly available constant strings like icon default path
    /// </summary>
    public class UpdatelibConstants
    {
        /// <summary>
        /// Public const values are copied into calling assemblies at build time; rebuild them after
        /// changing this.
        /// </summary>
        public const string DEFAULT_ICON_FILE = @"Resources\Images\icon_default.png";

        private UpdatelibConstants() { }
    }
}
