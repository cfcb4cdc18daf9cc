/*
 * Turns provider type enums into the name stems that ISBNHUProviderFactory builds file and class
 * names from; for example, PowerUsage leads to PowerUsageProvider.dll.
 */
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Utility;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Logger;

namespace MelsaVex.Provider.DataType
{
    public class ISBNHUDataType
    {
        /// <summary>
        /// Listed values map to fixed strings. Any other value falls back to the enum's ToString,
        /// which gives the member name, or the number for a value with no name.
        /// </summary>
        public static string GetProviderType(ISBNHUProviderType type)
        {
            switch (type)
            {
                case ISBNHUProviderType.IntelMST:
                    return "IntelMST";
                case ISBNHUProviderType.IntelDanbury:
                    return "IntelDanbury";
                case ISBNHUProviderType.IntelUSB:
                    return "IntelUSB";
                case ISBNHUProviderType.PowerUsage:
                    return "PowerUsage";
                case ISBNHUProviderType.IntelReg:
                    return "IntelReg";
                case ISBNHUProviderType.AutoUpdate:
                    return "AutoUpdate";
                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// Uses the same ToString fallback as GetProviderType for values not listed.
        /// </summary>
        public static string GetQueryProviderType(ISBNHUQueryProviderType type)
        {
            switch (type)
            {
                case ISBNHUQueryProviderType.VPro:
                    return "VPro";

                case ISBNHUQueryProviderType.WMI:
                    return "WMI";
                case ISBNHUQueryProviderType.AutoUpdate:
                    return "AutoUpdate";
                default:
                    return type.ToString();
            }
        }
    }
}
