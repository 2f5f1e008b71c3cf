/*
 * Wraps a deserialized Error as an exception. Message takes errorMessage, or errorName when that
 * is null or empty, Id takes errorCode, and ErrorCodeArea holds the given area or an empty string.
 */
using System;

namespace Nokia.PCFramework.OviShareNet
{
	/// <summary>
	/// Represents error returned by OVIShare.NET API.
	/// </summary>
	public class OviShareNetAPIException : Exception
	{
		public int Id;
		public string Message;
		public string ErrorCodeArea;

		public OviShareNetAPIException(Error err, string CodeArea)
		{
			if (string.IsNullOrEmpty(err.errorMessage))
			{
				Message = err.errorName;
			}else
			{
				Message = err.errorMessage;
			}
			Id = err.errorCode;
			ErrorCodeArea = CodeArea;
		}

		public OviShareNetAPIException(Error err)
		{
			if (string.IsNullOrEmpty(err.errorMessage))
			{
				Message = err.errorName;
			}else
			{
				Message = err.errorMessage;
			}
			Id = err.errorCode;
			ErrorCodeArea = "";
		}
	}
}
