/*
 * Carries named configuration values to GetConfiguration and SetConfiguration in a string-keyed
 * Hashtable; adding a name that already exists overwrites its value.
 */
using System;
using System.Collections;

namespace MelsaVex.Provider.ConfigProvider
{
    public class ConfigureContext
    {
        #region private_member
        private Hashtable properties;
        #endregion

        public ConfigureContext()
        {
            properties = new Hashtable();
        }

        /// <summary>
        /// A null name makes the Hashtable throw ArgumentNullException.
        /// </summary>
        public void AddProperty(String name, Object value)
        {
            if (properties.ContainsKey(name))
            {
                properties[name] = value;
            }
            else
            {
                properties.Add(name, value);
            }
        }

        /// <summary>
        /// A missing name and a name stored with a null value both return null.
        /// </summary>
        public Object GetProperty(String name)
        {
            if (properties.ContainsKey(name))
            {
                return properties[name];
            }
            return null;
        }

        public bool RemoveProperty(String name)
        {
            if (properties.ContainsKey(name))
            {
                properties.Remove(name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The returned collection is a live view of the Hashtable's keys, not a copy.
        /// </summary>
        public ICollection GetKeys()
        {
            return properties.Keys;
        }
    }
}
