using System;
using System.Linq;
using ManageabilityStack;
using ISBNetworkHealthUtility;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Utility;

namespace iSBNetworkHealthUtility
{
    public class AMTCommonUtility
    {
        /// <summary>
        /// Get AMT official name
        /// </summary>
        /// <param name="eAmtSku">AMT SKU</param>
        /// <param name="bFirstWord">Output will be the first letter of each word capitalized or not</param>
        /// <returns>official AMT name</returns>
        public static string GetOfficialAmtName(AMTSKU eAmtSku, bool bFirstWord)
        {
            string strOName = string.Empty;

            // An AMTSKU value with no case here gives an empty string. Only AMTSKUTYPE_NONE
            // depends on the capitalization flag.
            switch (eAmtSku)
            {
            case AMTSKU.AMTSKUTYPE_AMT:
                strOName = Properties.Resources.String_ProductName_AMT_IntelAMT;
                break;
            case AMTSKU.AMTSKUTYPE_SMB:
                strOName = Properties.Resources.String_ProductName_AMT_IntelStandardManageability;
                break;
            case AMTSKU.AMTSKUTYPE_EMA10X:
                strOName = Properties.Resources.String_ProductName_AMT_IntelLevelIIIManageability;
                break;
            case AMTSKU.AMTSKUTYPE_NONE:
                strOName = bFirstWord ? Properties.Resources.String_ProductName_AMT_Backup : Properties.Resources.String_ProductName_AMT_Backup_LowerCase;
                break;
            default:
                break;
            }
            return strOName;
        }

        /// <summary>
        /// Get AMT official name
        /// </summary>
        /// <param name="eAmtSku">AMT SKU</param>
        /// <param name="bFirstWord">Output will be the first letter of each word capitalized or not</param>
        /// <returns>official AMT name</returns>
        public static string GetOfficialAmtName(AMTSKU? eAmtSku, bool bFirstWord)
        {
            // A null SKU gets the same backup name as AMTSKUTYPE_NONE, so callers see no
            // difference between a missing SKU and no AMT.
            if (eAmtSku == null)
            {
                return bFirstWord ? Properties.Resources.String_ProductName_AMT_Backup : Properties.Resources.String_ProductName_AMT_Backup_LowerCase;
            }
            else
            {
                return GetOfficialAmtName((AMTSKU)eAmtSku, bFirstWord);
            }
        }

        /// <summary>
        /// Get the official name of the AMT on a local computer
        /// </summary>
        /// <param name="bFirstWord">Output will be the first letter of each word capitalized or not</param>
        /// <returns>official AMT name</returns>
        public static string GetOfficialLocalAmtName(bool bFirstWord)
        {
            HeciHelper rHeciHelper = HeciHelper.GetHeciHelper();
            // The name follows whatever SKU HeciHelper reports at the time of the call.
            return GetOfficialAmtName(rHeciHelper.AmtSku, bFirstWord);
        }

        /// <summary>
        /// Whether reflector existed in the network other than local machine.
        /// </summary>
        public static bool IsReflectorExist()
        {
            DiscoveryEngine rEngine = DiscoveryEngine.GetManager();
            System.Collections.ArrayList listReflectors = rEngine.GetReflectorIpList();
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1, "UI-CommonUtility.IsReflectorExist", "Discovered reflector count: {0}", listReflectors.Count);

            bool isFound = false;
            // Stops at the first address that is not local, so this is true only when at least one
            // reflector lies on another machine.
            foreach (string szReflectorIp in listReflectors)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1, "UI-CommonUtility.IsReflectorExist", "Ip with reflector: {0}", szReflectorIp);
                if (ISBNHUUtility.IsLocalIP(szReflectorIp) == false)            // Discounting local machine.
                {
                    isFound = true;
                    break;
                }
            }
            return isFound;
        }


        /// <summary>
        /// Information on all reflectors except local machine.
        /// </summary>
        public static System.Collections.ArrayList GetReflectorList()
        {
            // A fresh list is returned on every call, so callers can change it without touching
            // the discovery engine's list.
            System.Collections.ArrayList listFiltered = new System.Collections.ArrayList();
         

            DiscoveryEngine rEngine = DiscoveryEngine.GetManager();
            System.Collections.ArrayList listReflectors = rEngine.GetReflectorIpList();
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1, "UI-CommonUtility.GetReflectorList", "Discovered reflector count: {0}", listReflectors.Count);


            foreach (string szReflectorIp in listReflectors)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1, "UI-CommonUtility.GetReflectorList", "Ip with reflector: {0}", szReflectorIp);
                if (ISBNHUUtility.IsLocalIP(szReflectorIp) == false)            // Discounting local machine.
                {
                    listFiltered.Add(szReflectorIp);
                }
            }
            return listFiltered;
        }
   }

}
