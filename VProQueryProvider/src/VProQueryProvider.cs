using System;
using System.Collections;

using BelteTix.QueryProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.Management;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Logger;

namespace MelsaVex.Provider.QueryProvider
{
    /// <summary>
    /// Answers the VPRO inventory (USB blocking, backup, power usage and software health) of the
    /// local machine with the compliance objects of the config providers that own those usages,
    /// serialized. A remote machine reports them through its own service, so this provider is not
    /// available for it.
    /// </summary>
    public class VProQueryProvider : BaseInventoryQueryProvider
    {
        /// <summary>
        /// The pages show the messages of the last 30 days (InventoryQueryEngine.IsMessageOutofDate).
        /// </summary>
        private const int MessageLifeDays = 30;

        public VProQueryProvider()
            : base(ISBNHUQueryProviderType.VPro)
        {
        }

        public override bool IsSupport(string inventoryType)
        {
            return (inventoryType == InventoryTypeConstant.VPRO);
        }

        public override bool IsProviderAvailable(InventoryQueryContext context)
        {
            Object local = context.GetProperty(QueryContextContant.Local);

            return (local != null && String.Compare(local.ToString(), "true", true) == 0);
        }

        public override InventoryQueryResult EnumerateInventoryTypes(InventoryQueryContext context, ref ArrayList inventoryTypes)
        {
            inventoryTypes = new ArrayList();
            inventoryTypes.Add(InventoryTypeConstant.VPRO);

            return InventoryQueryResult.Succeed;
        }

        public override InventoryQueryResult EnumerateDataFields(InventoryQueryContext context, string inventoryType, ref ArrayList dataFields)
        {
            dataFields = new ArrayList();
            if (inventoryType != InventoryTypeConstant.VPRO)
            {
                return InventoryQueryResult.InventoryTypeNotSupport;
            }

            dataFields.Add(DataFieldConstant.USBBlocking);
            dataFields.Add(DataFieldConstant.Backup);
            dataFields.Add(DataFieldConstant.PowerUsage);
            dataFields.Add(DataFieldConstant.SecurityAppMonitor);

            return InventoryQueryResult.Succeed;
        }

        /// <summary>
        /// Holds every field that could be read; a field whose provider gives nothing is left out.
        /// </summary>
        public override InventoryQueryResult QueryInventoryType(InventoryQueryContext context, string inventoryType, ref Hashtable inventoryValue)
        {
            ArrayList dataFields = null;
            inventoryValue = new Hashtable();

            InventoryQueryResult result = EnumerateDataFields(context, inventoryType, ref dataFields);
            if (result != InventoryQueryResult.Succeed)
            {
                return result;
            }

            foreach (string dataField in dataFields)
            {
                string dataValue = string.Empty;
                if (QueryDataField(context, inventoryType, dataField, ref dataValue) == InventoryQueryResult.Succeed)
                {
                    inventoryValue.Add(dataField, dataValue);
                }
            }

            return InventoryQueryResult.Succeed;
        }

        public override InventoryQueryResult QueryDataField(InventoryQueryContext context, string inventoryType, string dataField, ref string dataValue)
        {
            if (inventoryType != InventoryTypeConstant.VPRO)
            {
                return InventoryQueryResult.InventoryTypeNotSupport;
            }

            ISBNHUProviderType providerType;
            if (dataField == DataFieldConstant.USBBlocking)
            {
                providerType = ISBNHUProviderType.IntelUSB;
            }
            else if (dataField == DataFieldConstant.Backup)
            {
                providerType = ISBNHUProviderType.IntelMST;
            }
            else if (dataField == DataFieldConstant.PowerUsage)
            {
                providerType = ISBNHUProviderType.PowerUsage;
            }
            else if (dataField == DataFieldConstant.SecurityAppMonitor)
            {
                providerType = ISBNHUProviderType.SecurityAppMonitor;
            }
            else
            {
                return InventoryQueryResult.DataFieldNotSupport;
            }

            // The manager gives null when the plug-in is missing or its usage is not activated.
            IBaseProvider provider = ISBNHUProviderManager.GetManager().GetProvider(providerType);
            if (provider == null)
            {
                return InventoryQueryResult.QUERY_PROVIDER_NOT_AVAILABLE;
            }

            // The power and software health providers choose their own period; the USB alerts are
            // those the pages still show.
            DateTime end = DateTime.Now;
            ComplianceBaseObject compliance = provider.GetComplianceInfo(context, end.AddDays(-MessageLifeDays), end);
            if (compliance == null)
            {
                Log(ISBNHULogLevel.Error, "QueryDataField {0}: {1} gave no compliance", dataField, providerType);
                return InventoryQueryResult.Failed;
            }

            dataValue = ComplianceBaseObject.Serialize(compliance);
            return InventoryQueryResult.Succeed;
        }
    }
}
