/*
 * Reads and writes namespaced properties on datastore items, converting values with Convert. An
 * absent property reads as NaN for doubles and as null for strings.
 */
using System;
using Nokia.MPlatform.MItems;

namespace Nokia.Photos
{
	class NPPropertyUtils
	{
		public static double GetDoubleProperty(IMItem item, string strName, string strNamespace)
		{
			double dblValue = double.NaN;
			if ((item.Properties).KeyExists(strName, strNamespace))
			{
				dblValue = Convert.ToDouble((item.Properties)[strName, strNamespace]);
			}
			return dblValue;
		}

		/// <summary>
		/// A null value leaves the item unchanged. Overwriting an existing property also sets the
		/// collection's Changed flag, but adding a new one does not set it here.
		/// </summary>
		public static void SetDoubleProperty(IMItem spMItem, string strName, string strNamespace, double? fVal)
		{
			if (null != fVal)
			{
				if ((spMItem.Properties).KeyExists(strName, strNamespace))
				{
					(spMItem.Properties)[strName, strNamespace] = fVal;
					(spMItem.Properties).Changed = true;
				}
				else
				{
					(spMItem.Properties).Add(fVal, strName, strNamespace);
				}
			}
		}

		public static string GetStringProperty(IMItem item, string strName, string strNamespace)
		{
			string retVal = null;
			if ((item.Properties).KeyExists(strName, strNamespace))
			{
				retVal = Convert.ToString((item.Properties)[strName, strNamespace]);
			}
			return retVal;
		}
	}
}
