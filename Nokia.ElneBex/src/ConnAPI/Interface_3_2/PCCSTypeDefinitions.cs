namespace Nokia.ElneBex.ConnAPI.Interface_3_2 
{
	/// <summary>
	/// Summary description for PCCSTypeDefinitions.
	/// </summary>
	internal class PCCSTypeDefinitions : ConnAPI.Interface_3_1.PCCSTypeDefinitions
	{
		/// <summary>
		/// Inherits every constant and struct unchanged from the 3.1 definitions.
		/// </summary>
		public PCCSTypeDefinitions()
		{
			// no implementation
		}
	}
}
