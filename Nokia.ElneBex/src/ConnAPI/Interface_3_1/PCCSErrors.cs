using System.Reflection;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1
{
    // error codes
    internal class PCCSErrors
    {
        /// <summary>
        /// Text for a ConnAPI result code: the name of the matching ECONA_ constant of this class
        /// or of the 3.2 additions, else the code in hex.
        /// </summary>
        public static string CONAError2String(uint errorCode)
        {
            foreach (System.Type type in new System.Type[] { typeof(PCCSErrors), typeof(Interface_3_2.PCCSErrors) })
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral && field.FieldType == typeof(uint) && (uint)field.GetRawConstantValue() == errorCode)
                        return field.Name;
                }
            }
            return "ConnAPI error 0x" + errorCode.ToString("X8");
        }
    }
}
