/*
 * Holds the data part of the service discovery controller: a country table kept as an XML string,
 * a field typed to hold an XmlDocument, and the configuration service address. The address
 * defaults to a built-in value that a per-user registry setting can override. The CdbUrl property
 * looks at the registry each time it is read, so a change to that value is picked up on the next
 * read, not only at startup.
 */
using System;
using System.Xml;
using Microsoft.Win32;

namespace Nokia.NokiaPhotos.Controllers.ServiceDiscovery
{
    /// <summary>
    /// The country table (mobile country code, English name, Windows three-letter region name)
    /// and the address of the configuration service.
    /// </summary>
    public partial class ServiceDiscoveryController
    {
        private XmlDocument _countrytable;

        /// <summary>
        /// The built-in address, used whenever the registry gives no non-empty string.
        /// </summary>
        private string _CdbUrl = "http://configuration.example/protocol/configuration";

        /// <summary>
        /// The configuration service address: the "CdbUrl" value of the service discovery settings
        /// key (HKCU\Software\Nokia\NokiaPhotos\SD) when set, else _CdbUrl.
        /// </summary>
        private string CdbUrl
        {
            get
            {
                // OpenSubKey gives null when the key does not exist. The null check on the next
                // line handles that case, and using accepts a null resource.
                using (RegistryKey registry = Registry.CurrentUser.OpenSubKey(@"Software\Nokia\NokiaPhotos\SD"))
                {
                    string strUrl = registry != null ? registry.GetValue("CdbUrl") as string : null;
                    // A missing value, an empty string or a value of another type (the as cast
                    // yields null) all fall back to the built-in address.
                    return String.IsNullOrEmpty(strUrl) ? _CdbUrl : strUrl;
                }
            }
        }

        /// <summary>
        /// There are 25 country elements, listed in order of English name. Each carries three
        /// attributes: mcc_code, eng_name and win_name.
        /// </summary>
        private string _strCountryCodes =
            "<country_list>" +
            "<country mcc_code=\"505\" eng_name=\"Australia\" win_name=\"AUS\"/>" +
            "<country mcc_code=\"232\" eng_name=\"Austria\" win_name=\"AUT\"/>" +
            "<country mcc_code=\"206\" eng_name=\"Belgium\" win_name=\"BEL\"/>" +
            "<country mcc_code=\"724\" eng_name=\"Brazil\" win_name=\"BRA\"/>" +
            "<country mcc_code=\"302\" eng_name=\"Canada\" win_name=\"CAN\"/>" +
            "<country mcc_code=\"460\" eng_name=\"China\" win_name=\"CHN\"/>" +
            "<country mcc_code=\"238\" eng_name=\"Denmark\" win_name=\"DNK\"/>" +
            "<country mcc_code=\"244\" eng_name=\"Finland\" win_name=\"FIN\"/>" +
            "<country mcc_code=\"208\" eng_name=\"France\" win_name=\"FRA\"/>" +
            "<country mcc_code=\"262\" eng_name=\"Germany\" win_name=\"DEU\"/>" +
            "<country mcc_code=\"404\" eng_name=\"India\" win_name=\"IND\"/>" +
            "<country mcc_code=\"272\" eng_name=\"Ireland\" win_name=\"IRL\"/>" +
            "<country mcc_code=\"222\" eng_name=\"Italy\" win_name=\"ITA\"/>" +
            "<country mcc_code=\"440\" eng_name=\"Japan\" win_name=\"JPN\"/>" +
            "<country mcc_code=\"334\" eng_name=\"Mexico\" win_name=\"MEX\"/>" +
            "<country mcc_code=\"204\" eng_name=\"Netherlands\" win_name=\"NLD\"/>" +
            "<country mcc_code=\"242\" eng_name=\"Norway\" win_name=\"NOR\"/>" +
            "<country mcc_code=\"260\" eng_name=\"Poland\" win_name=\"POL\"/>" +
            "<country mcc_code=\"268\" eng_name=\"Portugal\" win_name=\"PRT\"/>" +
            "<country mcc_code=\"250\" eng_name=\"Russia\" win_name=\"RUS\"/>" +
            "<country mcc_code=\"214\" eng_name=\"Spain\" win_name=\"ESP\"/>" +
            "<country mcc_code=\"240\" eng_name=\"Sweden\" win_name=\"SWE\"/>" +
            "<country mcc_code=\"228\" eng_name=\"Switzerland\" win_name=\"CHE\"/>" +
            "<country mcc_code=\"234\" eng_name=\"United Kingdom\" win_name=\"GBR\"/>" +
            "<country mcc_code=\"310\" eng_name=\"United States\" win_name=\"USA\"/>" +
            "</country_list>";
    }
}
