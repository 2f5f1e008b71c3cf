namespace Nokia.ElneBex
{
	/// <summary>
	/// <para>Windows error codes.</para>
	/// </summary>
	public partial class WinError
	{
		#region RO CONSTS DEFINITIONS
		#endregion // CONSTS


		#region CONSTRUCTORS
		// No external building allowed.
		private WinError()
		{
		}
		#endregion // CONSTRUCTORS
	}
}
