using System;

namespace MelsaVex.Provider.QueryProvider
{
    /// <summary>
    /// Key names for InventoryQueryContext. The fields are static but not readonly, so assigning to
    /// one changes the key for every later lookup.
    /// </summary>
    public class QueryContextContant
    {
        /// <summary>
        /// The connection to VPro provider
        /// </summary>
        public static string Connections = "Connections";

        /// <summary>
        /// The connection of CIMV2 namespace to WMI provider
        /// </summary>
        public static string CIMV2Connection = "CIMV2Connection";

        /// <summary>
        /// The connection to securitycenter namespace in WMI provider
        /// </summary>
        public static string SecurityCenterConnection = "SecurityCenterConnection";

        /// <summary>
        /// The conneciton to securitycenter2 namespace in WMI provider
        /// </summary>
        public static string SecurityCenter2Connection = "SecurityCenter2Connection";

        /// <summary>
        /// The registry connection
        /// </summary>
        public static string RegistryConnection = "RegistryConnection";

        /// <summary>
        /// The bitlocker connection
        /// </summary>
        public static string BitlockerConnection = "BitlockerConnection";

        /// <summary>
        /// The AMTSystem connecton
        /// </summary>
        public static string AMTSystem = "AMTSystem";

        /// <summary>
        /// The reflector IP
        /// </summary>
        public static string ReflectorIP = "ReflectorIP";

        /// <summary>
        /// The client version
        /// </summary>
        public static string ClientVersion = "ClientVersion";

        /// <summary>
        /// The version
        /// </summary>
        public static string Version = "Version";

        /// <summary>
        /// Whether the system is VPro presence
        /// </summary>
        public static string VProPresence = "VProPresence";

        /// <summary>
        /// The chassis type
        /// </summary>
        public static string ChassisType = "ChassisType";

        /// <summary>
        /// The host name
        /// </summary>
        public static string HostName = "hostName";

        /// <summary>
        /// The IP
        /// </summary>
        public static string IP = "IP";

        /// <summary>
        /// Whether it's local system
        /// </summary>
        public static string Local = "Local";

        /// <summary>
        /// The duration of execution
        /// </summary>
        public static string Duration = "Duration";

        /// <summary>
        /// The user name
        /// </summary>
        public static string UserName = "UserName";

        /// <summary>
        /// The password
        /// </summary>
        public static string Password = "Password";

        /// <summary>
        /// Whether it's done from service
        /// </summary>
        public static string IsQueryFromService = "IsQueryFromService";

    }

}
