/*
 * Gathers Intel AMT platform details for the provider framework: whether AMT is supported, its
 * version, whether it is enabled and its provisioning state. GetConfiguration and
 * GetComplianceInfo run the same steps: PlatformDetection supplies support and version, then
 * HeciHelper adds state fields only when it reports itself available. Initialize and Uninitialize
 * only log. In every method, exceptions are logged and swallowed unless Unhandled marks them as
 * fatal, in which case they are rethrown.
 */
using System;
using System.Security.Permissions;

using System.Resources; 

using Microsoft.Win32;

using BelteTix.QueryProvider;

using MelsaVex.Helper.Logger;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.DataType;

using ManageabilityStack;
using PlatformDetectionWrapper;

namespace MelsaVex.Provider.ConfigProvider
{
    public class AmtGeneralInfoProvider : BaseProvider
    {

        /// <summary>
        /// Registers this provider with the base class under the AmtGeneralInfo provider type.
        /// </summary>
        public AmtGeneralInfoProvider() : base (ISBNHUProviderType.AmtGeneralInfo)
        {
        }


        public override bool Initialize()
        {
            bool retVal = true;

            try
            {
                Log(ISBNHULogLevel.Normal, "AmtGeneralInfoProvider Initialize");
            }
            catch (Exception e)
            {
                // Fatal runtime exceptions are rethrown unchanged by the bare throw. Any other
                // exception is logged, and Initialize reports failure by returning false.
                if (Unhandled(e))
                    throw;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralInfoProvider:Initialize failed", "{0}", e.Message);
                retVal = false;
            }

            return retVal;
        }


        public override void Uninitialize()
        {
            try
            {
                Log(ISBNHULogLevel.Normal, "AmtGeneralInfoProvider Uninitialize");
            }
            catch (Exception e)
            {
                if (Unhandled(e))
                    throw;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralInfoProvider:Uninitialize failed", "{0}", e.Message);
            }
        }


        public override bool IsProviderAvailable()
        {
            // Always reports itself available. A machine without AMT is shown through the
            // AmtSupport field instead.
            return true; 
        }



        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
        public override BaseDataObject GetConfiguration(ConfigureContext context)
        {
            // Stays null only if the data object's constructor throws. After any later failure,
            // the catch logs it and the object is returned with whatever fields were set before
            // the exception.
            AmtGeneralInfoDataObject ampGeneralInfoObj = null;

            try
            {
                ampGeneralInfoObj = new AmtGeneralInfoDataObject();

                PlatformDetection pd = new PlatformDetection();
                bool amtSupport = pd.IsAmtSupport();
                ampGeneralInfoObj.AmtSupport = amtSupport.ToString();

                string amtVersion = System.String.Empty;
                // The version comes back through the ref argument. A null or empty result is
                // stored as "0.0", so AmtVersion is never empty once this line has run.
                pd.GetAmtVersion(ref amtVersion);
                ampGeneralInfoObj.AmtVersion = System.String.IsNullOrEmpty(amtVersion) ? "0.0" : amtVersion;

                HeciHelper mHeciHelper = HeciHelper.GetHeciHelper();
                // When the helper is unavailable, AmtEnabled and ProvisionState are never assigned
                // and keep the data object's defaults.
                if (mHeciHelper.IsAvailable)
                {
                    //Get more info
                    System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-US");

                    // AmtState is nullable, and null leaves the field unset. Otherwise the
                    // comparison gives "True" or "False".
                    if (mHeciHelper.AmtState != null)
                        ampGeneralInfoObj.AmtEnabled = (mHeciHelper.AmtState == true).ToString(cultureInfo);

                    if (mHeciHelper.ProvisioningState != null)
                    {
                        // The cast stores the numeric value rather than a name, so a state of 2 is
                        // written as "2".
                        int provisionState = (int)mHeciHelper.ProvisioningState;
                        ampGeneralInfoObj.ProvisionState = provisionState.ToString(cultureInfo);
                    }
                }

            }
            catch (Exception e)
            {
                if (Unhandled(e))
                    throw;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralInfoProvider:GetConfiguration failed", "{0}", e.Message);
            }

            return ampGeneralInfoObj;
        }


        public override int SetConfiguration(ConfigureContext context, BaseDataObject dataobj)
        {
            // Writes nothing and always returns 0, so callers cannot change AMT settings through
            // this provider.
            return 0;
        }



        /// <summary>
        /// The start and end times are not used. The result reflects the current AMT state, with
        /// the same steps as GetConfiguration plus the SKU.
        /// </summary>
        public override ComplianceBaseObject GetComplianceInfo(InventoryQueryContext context, System.DateTime start, System.DateTime end)
        {
            AmtGeneralInfoComplianceObject ampGeneralInfoObj = null;

            try
            {
                ampGeneralInfoObj = new AmtGeneralInfoComplianceObject();

                PlatformDetection pd = new PlatformDetection();
                bool amtSupport = pd.IsAmtSupport();
                ampGeneralInfoObj.AmtSupport = amtSupport.ToString();

                string amtVersion = System.String.Empty;
                pd.GetAmtVersion(ref amtVersion);
                ampGeneralInfoObj.AmtVersion = System.String.IsNullOrEmpty(amtVersion)? "0.0" : amtVersion;

                HeciHelper mHeciHelper = HeciHelper.GetHeciHelper();
                if (mHeciHelper.IsAvailable)
                {
                    //Get more info
                    System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-US");

                    if (mHeciHelper.AmtState != null)
                        ampGeneralInfoObj.AmtEnabled = (mHeciHelper.AmtState == true).ToString(cultureInfo);

                    if (mHeciHelper.ProvisioningState != null)
                    {
                        int provisionState = (int)mHeciHelper.ProvisioningState;
                        ampGeneralInfoObj.ProvisionState = provisionState.ToString(cultureInfo);
                    }

                    // Only the compliance object records the SKU. A null SKU leaves the field
                    // unset.
                    if (mHeciHelper.AmtSku != null)
                        ampGeneralInfoObj.AmtSku = mHeciHelper.AmtSku.ToString();
                }

            }
            catch (Exception e)
            {
                if (Unhandled(e))
                    throw;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralInfoProvider:GetComplianceInfo failed", "{0}", e.Message);
            }

            return ampGeneralInfoObj;
        }


        static private bool Unhandled(Exception exception)
        {
            // These exception types mean the process, app domain or thread cannot safely continue,
            // so the callers rethrow them instead of logging them.
            if (exception is OutOfMemoryException ||
                    exception is AppDomainUnloadedException ||
                    exception is BadImageFormatException ||
                    exception is CannotUnloadAppDomainException ||
                    exception is ExecutionEngineException ||
                    exception is InvalidProgramException ||
                    exception is System.Threading.ThreadAbortException)
                return true;
            // Every other exception is treated as recoverable: the caller logs it and returns a
            // default or partly filled result.
            return false;
        }

    }

}
