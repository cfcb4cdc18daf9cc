using System.Collections;
using MelsaVex.Helper.Logger;
using MelsaVex.Provider.DataType;
using BelteTix.QueryProvider;
using MelsaVex.Provider.Credential;


namespace MelsaVex.Provider.QueryProvider
{
    /// <summary>
    /// The inventory query result
    /// </summary>
    public enum InventoryQueryResult
    {
        /// <summary>
        /// Success
        /// </summary>
        Success,
        Succeed = Success,
        QUERY_CMD_SUCCESS = Success,
        /// <summary>
        /// The expected client library is not available
        /// </summary>
        ClientNotAvailable,
        QUERY_PROVIDER_NOT_AVAILABLE = ClientNotAvailable,
        /// <summary>
        /// The inventory type is not supported
        /// </summary>
        NotSupportInventory,
        InventoryTypeNotSupport = NotSupportInventory,
        QUERY_INVENTORY_TYPE_NOT_AVAILABLE = NotSupportInventory,
        /// <summary>
        /// The data fields is not supported
        /// </summary>
        NotSupportField,
        DataFieldNotSupport = NotSupportField,
        /// <summary>
        /// The query was made and failed
        /// </summary>
        Failed,
        QUERY_CMD_FAIL = Failed
    }

    /// <summary>
    /// Interface for inventory query provider
    /// </summary>
    public interface IInventoryQueryProvider
    {
        /// <summary>
        /// Set the endpoint credential manager
        /// </summary>
        /// <param name="manager">the endpoint credential manager</param>
        void SetEndpointCredentialManager(IQueryEndpointCredential manager);

        /// <summary>
        /// Check whether the provider is available
        /// </summary>
        /// <param name="context">The query context</param>
        /// <returns>true if available</returns>
        bool IsProviderAvailable(InventoryQueryContext context);

        /// <summary>
        /// Check whether the inventory type is supported
        /// </summary>
        /// <param name="inventoryType">the inventory type</param>
        /// <returns>true if supported</returns>
        bool IsSupport(string inventoryType);

        /// <summary>
        /// Enumerate inventory types
        /// </summary>
        /// <param name="context">The query context</param>
        /// <param name="inventoryTypes">the inventory types</param>
        /// <returns>the query result</returns>
        InventoryQueryResult EnumerateInventoryTypes(InventoryQueryContext context, ref ArrayList inventoryTypes);

        /// <summary>
        /// Enumerate the data field of specific inventory type
        /// </summary>
        /// <param name="context">The query context</param>
        /// <param name="inventoryType">the inventory type</param>
        /// <param name="dataFields">the data fields</param>
        /// <returns>the query result</returns>
        InventoryQueryResult EnumerateDataFields(InventoryQueryContext context, string inventoryType, ref ArrayList dataFields);

        /// <summary>
        /// Query inventory object by inventory type
        /// </summary>
        /// <param name="context">The query context</param>
        /// <param name="inventoryType">the inventory type</param>
        /// <param name="inventoryValue">the inventory values</param>
        /// <returns>the query result</returns>
        InventoryQueryResult QueryInventoryType(InventoryQueryContext context, string inventoryType, ref Hashtable inventoryValue);

        /// <summary>
        /// Query inventory object by data field
        /// </summary>
        /// <param name="context">The query context</param>
        /// <param name="inventoryType">the inventory type</param>
        /// <param name="dataField">the data field</param>
        /// <param name="dataValue">the data value</param>
        /// <returns>the query result</returns>
        InventoryQueryResult QueryDataField(InventoryQueryContext context, string inventoryType, string dataField, ref string dataValue);
    }  
}
