namespace Nokia.NokiaPhotos.Controllers.ServiceDiscovery
{
    /// <summary>
    /// Types of discovered services
    /// </summary>
    public enum DiscoveryType
    {
        /// <summary>
        /// None = 0 is the value an unassigned field of this type holds.
        /// </summary>
        None = 0,
        OnlineShare = 1,
        XpressPrint = 2
    }
}
