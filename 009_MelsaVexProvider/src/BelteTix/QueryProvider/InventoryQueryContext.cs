/*
 * Keeps named values for one inventory query in a Hashtable. AddProperty inserts a new name or
 * overwrites an existing one. GetProperty returns null for an absent name, so that case looks the
 * same as a stored null. RemoveProperty reports whether the name was present.
 */
using System.Collections;

namespace BelteTix.QueryProvider
{
    public class InventoryQueryContext
    {
        private Hashtable properties;

        public InventoryQueryContext()
        {
            this.properties = new Hashtable();
        }

        public void AddProperty(string name, object value)
        {
            // A plain Add on an existing key would throw, so an existing name is overwritten
            // instead.
            if (this.properties.ContainsKey(name))
            {
                this.properties[name] = value;
            }
            else
            {
               this.properties.Add(name, value);
            }
        }

        public object GetProperty(string name)
        {
            if (this.properties.ContainsKey(name))
            {
                return this.properties[name];
            }

            return null;
        }

        public bool RemoveProperty(string name)
        {
            if (this.properties.ContainsKey(name))
            {
                this.properties.Remove(name);
                return true;
            }
            return false;
        }
    }
}
