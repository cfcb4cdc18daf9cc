/*
 * Supplies auto-update settings as a provider of the AutoUpdate type. Both the configuration read
 * and the compliance read copy the same two private fields, update URL and new version, into a new
 * result object. Nothing in the class changes those fields, so every read reports their initial
 * values.
 */
using System;


using BelteTix.QueryProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.DataObject;


namespace MelsaVex.Provider.ConfigProvider
{
    public class AutoUpdateProvider : BaseProvider
    {
        
        /// <summary>
        /// Tags the base provider with the AutoUpdate type.
        /// </summary>
        public AutoUpdateProvider()
            : base(DataType.ISBNHUProviderType.AutoUpdate)
        {
        }

        public override bool Initialize()
        {
            return true;
        }

        public override void Uninitialize()
        {
        }

        public override bool IsProviderAvailable()
        {
            return true;
        }

        public override BaseDataObject GetConfiguration(ConfigureContext context)
        {            
            AutoUpdateDataObject autoupdateObj = null;
            // If construction throws, the message is logged and null is returned. A failure after
            // construction returns the partly filled object.
            try
            {
                autoupdateObj = new AutoUpdateDataObject();
                autoupdateObj.UpdateURL = m_updateURL;
                autoupdateObj.NewVersion = m_newVersion;
            }
            catch (Exception de)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AutoUpdateProvider:GetConfiguration failed", "{0}", de.Message);
            }            
            return autoupdateObj;
        }       

        public override int SetConfiguration(ConfigureContext context, BaseDataObject dataobj)
        {
            // Returns 0 without reading dataobj, so incoming settings are not stored.
            return 0;
        }        

        public override ComplianceBaseObject GetComplianceInfo(InventoryQueryContext context, DateTime start, DateTime end)
        {
            // The context, start and end are not read, so any time range gets the same result.
            AutoUpdateComplianceObject autoUpdateObj = null;
            try
            {
                autoUpdateObj = new AutoUpdateComplianceObject();
                autoUpdateObj.NewVersion = m_newVersion;
                autoUpdateObj.UpdateURL = m_updateURL;
            }
            catch (Exception de)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AutoUpdateProvider:GetComplianceInfo failed", "{0}", de.Message);
            }
            return autoUpdateObj;
        }

        /// <summary>
        /// Returns true for any value.
        /// </summary>
        public bool ExecuteAdd(int value)
        {
            return true;
        }
        #region Private Member Variables
        private string m_updateURL = "";
        /// <summary>
        /// Initial version reported by both read methods.
        /// </summary>
        private string m_newVersion = "1.0.0.1";
        #endregion
    }
}
