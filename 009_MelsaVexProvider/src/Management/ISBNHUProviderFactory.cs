/*
 * Creates provider objects by loading a DLL chosen from the provider type and instantiating a
 * class inside it by full name. Both methods find the folder of the BelteTix.dll module, map the
 * type to a name stem through ISBNHUDataType, and build the file and class names from that stem.
 * Query providers come only from their own DLL. Configuration providers fall back to a
 * FaultProvider class inside this assembly when the DLL route fails. Load failures are logged and
 * end in null.
 */
using System;
using System.Reflection;
using MelsaVex.Helper.Logger;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.QueryProvider;
using MelsaVex.Provider.ConfigProvider;

namespace MelsaVex.Provider.Management
{
    /// <summary>
    /// Loads providers by name from DLLs in the same folder as BelteTix.dll.
    /// </summary>
    public class ISBNHUProviderFactory
    {

        public static IInventoryQueryProvider CreateQueryProvider(ISBNHUQueryProviderType type)
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            // Throws if this assembly has no module named BelteTix.dll; nothing here catches that.
            string location = assem.GetModule("BelteTix.dll").FullyQualifiedName;

            // Keeps everything before the last slash or backslash, leaving the folder; a path with
            // neither is used whole.
            int pathindex = location.LastIndexOfAny(new char[] { '\\', '/' });
            if (pathindex != -1)
            {
                location = location.Substring(0, pathindex);
            }

            string str = ISBNHUDataType.GetQueryProviderType(type);


            if (str != "")
            {
                ISBNHULogger logger = ISBNHULogger.GetLogger();

                try
                {
                    // Example: type WMI loads WMIQueryProvider.dll and creates
                    // MelsaVex.Provider.QueryProvider.WMIQueryProvider.
                    string providerFile = location + "\\" + str + "QueryProvider.dll";
                    string providerClass = "MelsaVex.Provider.QueryProvider." + str + "QueryProvider";
                    logger.Log(ISBNHULogLevel.INFORM, "InventoryProviderFactory", "Load Provider : {0}", providerFile);
                    // Assembly.LoadFile needs an absolute path, which the module's fully qualified
                    // name provides.
                    Assembly providerlib = Assembly.LoadFile(providerFile);
                    if (providerlib != null)
                    {
                        // CreateInstance returns null when the class is missing, which falls
                        // through to the final return null. A class that does not implement the
                        // interface throws InvalidCastException, and none of the catches below
                        // handle it.
                        IInventoryQueryProvider provider = (IInventoryQueryProvider)providerlib.CreateInstance(providerClass);
                        if (provider != null)
                        {
                            return provider;
                        }
                    }
                }
                catch (System.IO.FileNotFoundException e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateQueryProvider", "{0}", e.Message);
                }
                catch (System.IO.FileLoadException e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateQueryProvider", "{0}", e.Message);
                }
                catch (System.BadImageFormatException e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateQueryProvider", "{0}", e.Message);
                }
                catch (System.ArgumentNullException e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateQueryProvider", "{0}", e.Message);
                }
            }
            // Reached when loading failed, the class was missing or the stem was empty.
            return null;
        }

        /// <summary>
        /// Unlike CreateQueryProvider, this method catches any exception from the DLL route, so a
        /// cast failure or an exception thrown in the provider's constructor also leads to the
        /// fallback.
        /// </summary>
        public static IBaseProvider CreateProvider(ISBNHUProviderType type)
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            string location = assem.GetModule("BelteTix.dll").FullyQualifiedName;

            int pathindex = location.LastIndexOfAny(new char[] { '\\', '/' });
            if (pathindex != -1)
            {
                location = location.Substring(0, pathindex);
            }

            string str = ISBNHUDataType.GetProviderType(type);

            if (str != "")
            {
                ISBNHULogger logger = ISBNHULogger.GetLogger();

                try
                {
                    // Example: IntelUSB loads IntelUSBProvider.dll and creates
                    // MelsaVex.Provider.ConfigProvider.IntelUSBProvider.
                    string providerFile = location + "\\" + str + "Provider.dll";
                    string providerClass = "MelsaVex.Provider.ConfigProvider." + str + "Provider";
                    logger.Log(ISBNHULogLevel.INFORM, "CreateProvider", "Load Provider : {0}", providerFile);
                    Assembly providerlib = Assembly.LoadFile(providerFile);
                    if (providerlib != null)
                    {
                        // A null instance from a missing class skips this return and moves on to
                        // the fallback below.
                        IBaseProvider provider = (IBaseProvider)providerlib.CreateInstance(providerClass);
                        if (provider != null)
                        {
                            return provider;
                        }
                    }
                }
                catch (System.IO.FileNotFoundException e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateProvider", "{0}", e.Message);
                }
                catch (System.IO.FileLoadException e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateProvider", "{0}", e.Message);
                }
                catch (System.BadImageFormatException e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateProvider", "{0}", e.Message);
                }
                catch (System.ArgumentNullException e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateProvider", "{0}", e.Message);
                }
                catch (Exception e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateProvider", "{0}", e.Message);
                }
                // The fallback looks the class up in this assembly instead; for example, IntelUSB
                // becomes MelsaVex.Provider.ConfigProvider.IntelUSBFaultProvider.
                try
                {
                    string providerClass = ISBNHUDataType.GetProviderType(type);
                    providerClass = "MelsaVex.Provider.ConfigProvider." + providerClass + "FaultProvider";
                    // Runs the FaultProvider's constructor, which for IntelUSB loads the alert log
                    // file and adds its event.
                    IBaseProvider provider = (IBaseProvider)assem.CreateInstance(providerClass);
                    if (provider != null)
                    {
                        return provider;
                    }
                    else
                    {
                        // A null instance means this assembly has no class by that name, and the
                        // method then returns null.
                        logger.Log(ISBNHULogLevel.ERROR, "CreateProvider", "Create {0} Failed", providerClass);
                    }
                }
                catch (Exception e)
                {
                    logger.Log(ISBNHULogLevel.ERROR, "CreateProvider", "Create Default Provider Failed: {0}", e.Message);
                }
            }
            return null;
        }
    }
}
