using System;
using MelsaVex.Helper.Constant;

namespace MelsaVex.Helper.Setting
{
    /// <summary>
    /// A group of settings stored as values of one key under the common catalog. Every property
    /// of a derived class reads and writes the registry directly, so a new object sees what
    /// another one wrote.
    /// </summary>
    public abstract class SettingBase
    {
        private readonly string m_strKey;

        protected SettingBase(string key)
        {
            m_strKey = key;
        }

        protected object GetValue(string name)
        {
            return RegistrySettingMethod.GetValue(RegistrySettingCatalog.CommonSetting, m_strKey, name);
        }

        protected void SetValue(string name, object value)
        {
            if (value == null)
            {
                RegistrySettingMethod.DeleteValue(RegistrySettingCatalog.CommonSetting, m_strKey, name);
            }
            else
            {
                RegistrySettingMethod.SetValue(RegistrySettingCatalog.CommonSetting, m_strKey, name, value);
            }
        }

        protected string GetString(string name, string defaultValue)
        {
            object value = GetValue(name);
            return (value == null) ? defaultValue : value.ToString();
        }

        protected bool GetBool(string name, bool defaultValue)
        {
            object value = GetValue(name);
            if (value is int)
            {
                return (int)value != 0;
            }
            bool result;
            return (value != null && bool.TryParse(value.ToString(), out result)) ? result : defaultValue;
        }
    }
}
