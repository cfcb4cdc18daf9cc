using System;
using System.Collections;

namespace MelsaVex.Provider.QueryProvider.SysRegistry
{
    /// <summary>
    /// A registry reached through some connection; RegistryRemote reads it through WMI.
    /// </summary>
    public abstract class RegistryObject
    {
        /// <summary>
        /// Only subclasses set this. SystemHealth checks it on a RegistryRemote before reading
        /// values.
        /// </summary>
        public bool IsConnected { get; protected set; }

        public abstract ArrayList EnumerateKeys(baseKey RootKey, string key);

        public abstract ArrayList EnumerateValues(baseKey RootKey, string key);

        /// <summary>
        /// The value comes back as text whatever its type; SystemHealth treats an empty string as
        /// not configured.
        /// </summary>
        public abstract string GetValue(baseKey RootKey, string key, string valueName, valueType ValueType);

        public abstract void SetValue(baseKey RootKey, string key, string valueName, string value, valueType ValueType);

        public abstract Boolean Connect();
    }
}
