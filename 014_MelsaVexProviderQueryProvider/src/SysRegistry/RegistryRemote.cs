/*
 * Reads and writes the registry of a computer reached through a WMI ManagementScope by invoking
 * StdRegProv methods. The constructor builds invocation options for the 64-bit provider and
 * connects once. Each public method then checks IsConnected, builds a StdRegProv class object on
 * the shared scope, fills hDefKey and sSubKeyName (plus sValueName for single values) and invokes
 * a method with the shared options. GetValue and SetValue take their method name from the value
 * type through ConvertGetType or ConvertSetType. A ManagementException is printed to the console
 * and the method returns its empty default. The enums supply the value types and the root key
 * handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;

namespace MelsaVex.Provider.QueryProvider.SysRegistry
{
    public class RegistryRemote : RegistryObject
    {
        /// <summary>
        /// Every StdRegProv call runs against this scope, which Connect opens.
        /// </summary>
        readonly ManagementScope connectionScope;

        ConnectionOptions options;
        /// <summary>
        /// Used by every InvokeMethod call; the MaxValue timeout means a call waits without a time
        /// limit.
        /// </summary>
        InvokeMethodOptions invkoptions = null;
        //This new instance of RegistryRemote takes a scope as a parameter.
        //The method invocation options request the 64-bit registry provider.
        //Then we take the options of the given scope and keep the scope itself.
        //After we set these arguments we are simply connecting to a remote computer.

        public RegistryRemote(ManagementScope regscope)
        {

            ManagementNamedValueCollection um = new ManagementNamedValueCollection();
            um.Add("__ProviderArchitecture", 64);
            // Paired with the entry above, this asks WMI to load only the 64-bit provider version
            // and to fail otherwise.
            um.Add("__RequiredArchitecture", true);
            invkoptions = new InvokeMethodOptions(um, System.TimeSpan.MaxValue);
            options = regscope.Options;
            connectionScope = regscope;
            // A failed connection is swallowed by Connect, which leaves IsConnected false, so
            // later calls return empty results.
            Connect();
        }

        //This method returns an array of currently available keys
        //it uses StdRegProv and its EnumKey method, the returned names are put into an ArrayList.
        public override ArrayList EnumerateKeys(baseKey RootKey, string key)
        {
            ArrayList keys = new ArrayList();

            // When not connected, the empty list comes back without contacting the provider, and
            // nothing here retries Connect.
            if (IsConnected)
            {
                try
                {
                    // A new class object bound to the shared scope is built on each call, so
                    // nothing is cached between calls.
                    ManagementClass mClass = new ManagementClass(connectionScope, new System.Management.ManagementPath("DEFAULT:StdRegProv"), new System.Management.ObjectGetOptions());

                    ManagementBaseObject inParam = mClass.GetMethodParameters("EnumKey");

                    // The baseKey value is passed as its uint handle, for example
                    // HKEY_LOCAL_MACHINE as 0x80000002.
                    inParam["hDefKey"] = RootKey;
                    inParam["sSubKeyName"] = key;

                    ManagementBaseObject outColl = mClass.InvokeMethod("EnumKey", inParam, invkoptions);

                    if (outColl != null)
                    {
                        // sNames can be null, for example when the key has no subkeys, and the
                        // check below turns that into an empty list.
                        string[] values = (string[])outColl["sNames"];

                        if (values != null && values.Length > 0)
                        {
                            keys.AddRange(values);
                        }
                    }

                }
                catch (ManagementException mex)
                {
                    // Errors are only printed, and every step that can throw comes before
                    // AddRange, so the caller gets an empty list.
                    Console.WriteLine("An error occurred: " + mex.Message);
                }

            }

            return keys;

        }

        //Enumerates values with the specified key.
        public override ArrayList EnumerateValues(baseKey RootKey, string key)
        {
            ArrayList values = new ArrayList();

            if (IsConnected)
            {
                try
                {
                    ManagementClass mClass = new ManagementClass(connectionScope, new System.Management.ManagementPath("DEFAULT:StdRegProv"), new System.Management.ObjectGetOptions());

                    ManagementBaseObject inParam = mClass.GetMethodParameters("EnumValues");

                    inParam["hDefKey"] = RootKey;
                    inParam["sSubKeyName"] = key;

                    ManagementBaseObject outColl = mClass.InvokeMethod("EnumValues", inParam, invkoptions);

                    if (outColl != null)
                    {
                        string[] value = (string[])outColl["sNames"];

                        if (value != null && value.Length > 0)
                        {
                            values.AddRange(value);
                            // Unlike EnumerateKeys, which keeps the provider's order, the names
                            // are sorted with the ArrayList default comparer.
                            values.Sort();

                        }
                    }

                }
                catch (ManagementException mex)
                {
                    Console.WriteLine("An error occurred: " + mex.Message);
                }

            }

            return values;
        }

        //This method takes a key name, value name, value type as parameters and returns a string
        //with the content within the specified path.
        //Binary content is returned as bytes concatenated with ','.
        public override string GetValue(baseKey RootKey, string key, string valueName, valueType ValueType)
        {
            string strValue = string.Empty;

            if (IsConnected)
            {
                try
                {
                    // The value type picks both the method and the output property that is read,
                    // for example DWORD gives GetDWORDValue and uValue.
                    string nType = ConvertGetType(ValueType);
                    string retString = string.Empty;

                    ManagementClass mClass = new ManagementClass(connectionScope, new System.Management.ManagementPath("DEFAULT:StdRegProv"), new System.Management.ObjectGetOptions());

                    ManagementBaseObject inParam = mClass.GetMethodParameters(nType);

                    inParam["hDefKey"] = RootKey;
                    inParam["sSubKeyName"] = key;
                    inParam["sValueName"] = valueName;

                    ManagementBaseObject outParam = mClass.InvokeMethod(nType, inParam, invkoptions);

                    try
                    {
                        // A null result or a non-zero ReturnValue leaves retString empty, so a
                        // missing value reads as an empty string.
                        if (outParam != null)

                            if ((uint)outParam["ReturnValue"] == 0)
                            {
                                //based on the valueType enumeration, converts value data to a human readable string.
                                if (ValueType == valueType.DWORD)
                                {

                                    // DWORD data is formatted in decimal, for example 255 becomes
                                    // "255".
                                    retString = outParam["uValue"].ToString();

                                }
                                else if (ValueType == valueType.BINARY)
                                {

                                    // Each byte is written in decimal followed by a comma, so the
                                    // bytes 1 and 255 give "1,255," with a trailing comma.
                                    foreach (byte b in ((byte[])outParam["uValue"]))
                                    {
                                        retString = retString + b + ",";

                                    }

                                }
                                else
                                {
                                    // MULTI_STRING also lands here; its sValue is an array, so its
                                    // strings are joined with ','.
                                    retString = outParam["sValue"] is string[] ? string.Join(",", (string[])outParam["sValue"]) : outParam["sValue"].ToString();

                                }
                            }
                    }
                    catch (Exception e)
                    {


                        // Any failure while reading the output, such as a cast that fails, returns
                        // the exception message in place of the value.
                        retString = e.Message.ToString();
                    }

                    strValue = retString;


                }


                catch (ManagementException mex)
                {
                    // Errors while building or invoking the method are printed, and an empty
                    // string is returned.
                    Console.WriteLine("An error occurred: " + mex.Message);
                }

            }



            return strValue;
        }

        //Sets value for the path and value name
        public override void SetValue(baseKey RootKey, string key, string valueName, string value, valueType ValueType)
        {
            if (IsConnected)
            {
                try
                {
                    // The write method name comes from the value type, for example STRING gives
                    // SetStringValue.
                    string nType = ConvertSetType(ValueType);

                    ManagementClass mClass = new ManagementClass(connectionScope, new System.Management.ManagementPath("DEFAULT:StdRegProv"), new System.Management.ObjectGetOptions());

                    ManagementBaseObject inParam = mClass.GetMethodParameters(nType);

                    //Pass value by pretty simple Set method
                    inParam["hDefKey"] = RootKey;
                    inParam["sSubKeyName"] = key;
                    inParam["sValueName"] = valueName;
                    // Only STRING and DWORD are written; any other type returns before the
                    // provider is invoked.
                    switch (ValueType)
                    {
                        case valueType.STRING:

                            inParam["sValue"] = value;
                            break;
                        case valueType.DWORD:
                            inParam["uValue"] = value;
                            break;
                        default:
                            return;
                    }


                    // The output object is not read, so only a thrown ManagementException is
                    // reported.
                    ManagementBaseObject outParam = mClass.InvokeMethod(nType, inParam, invkoptions);


                }
                catch (ManagementException mex)
                {
                    Console.WriteLine("An error occurred: " + mex.Message);
                }

            }

        }

        //if the connection exists then do nothing, otherwise, try to connect.
        public override Boolean Connect()
        {
            try
            {
                // An already open scope is kept as it is, and IsConnected is set to true in either
                // case.
                if (connectionScope.IsConnected == false)
                    connectionScope.Connect();
                IsConnected = true;
            }
            catch
            {
                // Any exception, not only a ManagementException, marks the object as disconnected
                // and makes Connect return false.
                IsConnected = false;
            }

            return IsConnected;
        }

        public static string ConvertGetType(valueType type)
        {
            // Prefixing G to the shared suffix builds a read method name, for example BINARY gives
            // GetBinaryValue.
            return "G" + ConvertType(type);
        }

        public static string ConvertSetType(valueType type)
        {
            return "S" + ConvertType(type);
        }

        //Converts enumeration declared below to string based method names.
        private static string ConvertType(valueType type)
        {
            switch (type)
            {
                case valueType.BINARY: return "etBinaryValue";
                case valueType.DWORD: return "etDWORDValue";
                case valueType.STRING: return "etStringValue";
                case valueType.MULTI_STRING: return "etMultiStringValue";
                case valueType.EXPANDED_STRING: return "etExpandedStringValue";
                // A type without a case gets an empty suffix, which leaves only the one-letter
                // prefix as the method name.
                default: return string.Empty;
            };
        }

    }
    //enum used to select registry value types.
    public enum valueType
    {
        BINARY,
        DWORD,
        QWORD,
        EXPANDED_STRING,
        MULTI_STRING,
        STRING
    }

    //registry root key values.
    public enum baseKey : uint
    {
        /// <summary>
        /// Each value is the uint root handle that the methods above write straight into hDefKey.
        /// </summary>
        HKEY_CLASSES_ROOT = 0x80000000u,
        HKEY_CURRENT_USER = 0x80000001u,
        HKEY_LOCAL_MACHINE = 0x80000002u,
        HKEY_USERS = 0x80000003u,
        HKEY_CURRENT_CONFIG = 0x80000005u,
    }
}
