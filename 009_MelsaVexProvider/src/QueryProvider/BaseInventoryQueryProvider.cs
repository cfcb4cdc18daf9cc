/*
 * Abstract base for inventory query providers. It stores the query provider kind fixed at
 * construction, a logger obtained once, and a credential source that starts null. Subclasses
 * implement the availability, enumeration and query methods and use Log and GetEndpointCredential.
 * SetEndpointCredentialManager must be called before GetEndpointCredential, which dereferences the
 * source without a null check.
 */
using System;

using MelsaVex.Helper.Logger;
using MelsaVex.Provider.DataType;
using BelteTix.QueryProvider;

using MelsaVex.Provider.Credential;

namespace MelsaVex.Provider.QueryProvider
{
    /// <summary>
    /// Base class for query provider
    /// </summary>
    public abstract class BaseInventoryQueryProvider : IInventoryQueryProvider
    {
        private ISBNHULogger logger;
        private ISBNHUQueryProviderType type;
        private IQueryEndpointCredential epQueryManager;

        public BaseInventoryQueryProvider(ISBNHUQueryProviderType type)
        {
            this.type = type;
            this.logger = ISBNHULogger.GetLogger();
            this.epQueryManager = null;
        }        

        protected void Log(ISBNHULogLevel level, string format, params object[] param)
        {
            // Does nothing if no logger was obtained. Entries are tagged with the runtime type
            // name of the concrete subclass, not this base class.
            if (this.logger != null)
                this.logger.Log(level, this.GetType().ToString(), format, param);
        }       

        public void SetEndpointCredentialManager(IQueryEndpointCredential manager)
        {
            this.epQueryManager = manager;
        }

        /// <summary>
        /// Passes the host name straight to the credential source set through
        /// SetEndpointCredentialManager.
        /// </summary>
        protected EndpointCredentialData GetEndpointCredential(string hostName)
        {
           return this.epQueryManager.GetEndpointCredential(hostName);
        }

        public abstract bool IsProviderAvailable(InventoryQueryContext context);

        public abstract InventoryQueryResult EnumerateInventoryTypes(InventoryQueryContext context, ref System.Collections.ArrayList inventoryTypes);

        public abstract InventoryQueryResult EnumerateDataFields(InventoryQueryContext context, string inventoryType, ref System.Collections.ArrayList dataFields);

        public abstract InventoryQueryResult QueryInventoryType(InventoryQueryContext context, string inventoryType, ref System.Collections.Hashtable inventoryValue);

        public abstract InventoryQueryResult QueryDataField(InventoryQueryContext context, string inventoryType, string dataField, ref string dataValue);

        public abstract bool IsSupport(string inventoryType);

        /// <summary>
        /// Read-only, set once by the constructor.
        /// </summary>
        public ISBNHUQueryProviderType Type
        {
            get { return this.type; }
        }
    }  
}
