namespace Nokia.ElneBex
{
    public class CONADeviceProductInfo
    {
        private string productCode;
        /// <summary>
        /// Contains product code string of the device to be found
        /// </summary>
        public string ProductCode
        {
            get
            {
                // A missing product code is reported as an empty string, never null.
                return productCode == null ? "" : productCode;
            }
        }

        /// <summary>
        /// Creates product info structure from native (unmanaged CONA API).
        /// </summary>
        /// <param name="productInfo">Native (unmanaged CONA API) structure.</param>
        /// <returns>Product info structure.</returns>
        internal static CONADeviceProductInfo Create
            (ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions.CONAPI_DEVICE_INFO_PRODUCT productInfo)
        {
            CONADeviceProductInfo info = new CONADeviceProductInfo();

            // Copies only the product code from the native structure.
            info.productCode = productInfo.strProductCode;
            
            return info;
        }
    }
}
