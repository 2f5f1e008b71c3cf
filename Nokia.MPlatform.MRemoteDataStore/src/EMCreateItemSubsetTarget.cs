namespace Nokia.MPlatform.MRemoteDataStore
{
	/// <summary>
	/// <para>Constants used by remote datastores for the CreateItemSubset method.</para>
	/// </summary>
	public enum EMCreateItemSubsetTarget
	{
		/// <summary>
		/// <para>
		///     Indicates that the subset should be filtered for items transferred from
		///     the mobile device.
		/// </para>
		/// </summary>
		EMCreateItemSubsetTarget_Remote = 1,
		/// <summary>
		/// <para>
		///     Indicates that the subset should be filtered for items transferred from
		///     the PC.
		/// </para>
		/// </summary>
		EMCreateItemSubsetTarget_Local = 2,
	}
}
