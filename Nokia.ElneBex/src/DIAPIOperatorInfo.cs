/*
 * Read-only snapshot, from outside, of operator data: country codes, network code and name. It is
 * created through Create or a subclass, since the constructor and setters are protected.
 */
using System;
using Nokia.ElneBex.ConnAPI.Interface_3_3.DeviceInfoAPI;

namespace Nokia.ElneBex
{
    public class DIAPIOperatorInfo
    {
        private int countryCode;
        private int countryCodeInter;
        private int networkCode;
        private string operatorName;

        protected DIAPIOperatorInfo()
        {
		
        }

        public Int32 CountryCode
        {
            get { return countryCode; }
            protected set { countryCode = value; }
        }

        public Int32 CountryCodeInter
        {
            get { return countryCodeInter; }
            protected set { countryCodeInter = value; }
        }

        public Int32 NetworkCode
        {
            get { return networkCode; }
            protected set { networkCode = value; }
        }

        public String OperatorName
        {
            get { return operatorName; }
            protected set { operatorName = value; }
        }

        
        #region Static members

		internal static unsafe DIAPIOperatorInfo Create(ConnAPI.Interface_3_3.DeviceInfoAPI.DIAPIDefinitions.DIAPI_OPERATOR_INFO operatorInfo)
		{
			DIAPIOperatorInfo result = new DIAPIOperatorInfo();
            
			// The integer codes are copied by value. Create writes the backing fields directly,
			// which has the same effect as the protected setters.
			result.countryCode = operatorInfo.dwCountryCode;
			result.countryCodeInter = operatorInfo.dwCountryCodeInter;
			result.networkCode = operatorInfo.dwNetworkCode;
			// The name is copied out of the native null-terminated UTF-16 buffer into a managed
			// string, so that pointer need not stay valid afterwards.
			result.operatorName = new string(operatorInfo.pstrOperatorName);

			return result;
		}

		#endregion
    }
}
