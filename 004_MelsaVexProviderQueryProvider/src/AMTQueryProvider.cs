/*
 * Answers inventory queries against a remote management system object that the caller places in
 * the query context under the AMTSystem key. A caller checks IsSupport and IsProviderAvailable,
 * lists types with EnumerateInventoryTypes and fields with EnumerateDataFields, then fetches a
 * whole type as a Hashtable through QueryInventoryType or a single value through QueryDataField.
 * QueryInventoryType reads hardware assets, watchdog agents, the event log, power state and the
 * firmware SKU from that object, and serialises the agent and event data into strings. Outcomes
 * are reported as InventoryQueryResult codes. Exceptions inside the hardware, event log and system
 * branches are caught and returned as Failed.
 */
using System;
using System.Collections;
using ManageabilityStack;
using MelsaVex.Provider.DataType;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Utility;

namespace MelsaVex.Provider.QueryProvider
{
    /// <summary>
    /// Declares no fields of its own, and every query reads the AmtSystem again from the context it
    /// is handed, so one instance can serve different contexts.
    /// </summary>
    public class AMTQueryProvider : BaseInventoryQueryProvider
    {
        /// <summary>
        /// Passes the AMT provider type to the base class; no other setup is done here.
        /// </summary>
        public AMTQueryProvider()
            : base(ISBNHUQueryProviderType.AMT)
        {

        }

        /// <summary>
        /// Matching uses exact, case-sensitive string equality, so a type name that differs only in
        /// case is rejected. The watchdog agent type is accepted here although
        /// EnumerateInventoryTypes never lists it.
        /// </summary>
        public override bool IsSupport(string inventoryType)
        {
            // General info is listed by EnumerateInventoryTypes and accepted here.
            return (inventoryType == InventoryTypeConstant.AMTHardwareAsset) ||
                   (inventoryType == InventoryTypeConstant.AMTEventLog) ||
                   (inventoryType == InventoryTypeConstant.AMTWatchDogAgent) ||
                   (inventoryType == InventoryTypeConstant.AMTSystem) ||
                   (inventoryType == InventoryTypeConstant.AMT3PDS) ||
                   (inventoryType == InventoryTypeConstant.AMTGeneralInfo);
        }

        public override bool IsProviderAvailable(BelteTix.QueryProvider.InventoryQueryContext context)
        {
            // A context with no AMTSystem entry casts to null and yields false rather than an
            // exception. Otherwise the provider counts as usable only while the system reports
            // Connected.
            AmtSystem computer = (AmtSystem)context.GetProperty(QueryContextContant.AMTSystem);
            return (computer != null) && (computer.State == AmtSystemObjState.Connected);
        }

        public override InventoryQueryResult EnumerateInventoryTypes(BelteTix.QueryProvider.InventoryQueryContext context,
                                                                     ref ArrayList inventoryTypes)
        {
            // The ref list is always replaced, so any list the caller passed in is discarded.
            inventoryTypes = new ArrayList();
            // A local query exposes only the event log and general info. A remote query adds
            // hardware asset, 3PDS and system, giving five types in the order added.
            if (isLocalAMTQuery(context))
            {
                inventoryTypes.Add(InventoryTypeConstant.AMTEventLog);
                inventoryTypes.Add(InventoryTypeConstant.AMTGeneralInfo);
            }
            else
            {
                inventoryTypes.Add(InventoryTypeConstant.AMTHardwareAsset);
                inventoryTypes.Add(InventoryTypeConstant.AMTEventLog);
                inventoryTypes.Add(InventoryTypeConstant.AMT3PDS);
                inventoryTypes.Add(InventoryTypeConstant.AMTSystem);
                inventoryTypes.Add(InventoryTypeConstant.AMTGeneralInfo);
            }

            return InventoryQueryResult.Succeed;
        }
        private static bool isLocalAMTQuery(BelteTix.QueryProvider.InventoryQueryContext context)
        {
            bool localFlag =false;
            // The Local property is read through its string form and parsed inside the try, so a
            // value that is not a boolean string counts as remote.
            string isLocal = context.GetProperty(QueryContextContant.Local).ToString();
            try
            {
                // bool.Parse accepts "True" or "false" in any case, with surrounding whitespace.
                // Other text such as "1" or "yes" throws FormatException, which is caught below
                // and gives false.
                localFlag = bool.Parse(isLocal);
            }
            catch (Exception)
            {
                localFlag = false;
            }
            return localFlag;
        }

        public override InventoryQueryResult EnumerateDataFields(BelteTix.QueryProvider.InventoryQueryContext context,
                                                                 string inventoryType,
                                                                 ref ArrayList dataFields)
        {
            // The ref list is replaced first, so an unsupported type returns
            // InventoryTypeNotSupport with an empty list.
            dataFields = new ArrayList();
            // QueryInventoryType fills more keys for this type than are listed here: chassis type,
            // media serial numbers, and battery manufacturer and device name.
            if (inventoryType == InventoryTypeConstant.AMTHardwareAsset)
            {
                dataFields.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_Manufacture);
                dataFields.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_UUID);
                dataFields.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_Product);
                dataFields.Add(DataFieldConstant.PT_PROCESSOR_Manufacture);
                dataFields.Add(DataFieldConstant.PT_PROCESSOR_Version);
                dataFields.Add(DataFieldConstant.PT_PROCESSOR_ID);
                dataFields.Add(DataFieldConstant.PT_MEDIA_DEVICE_MaxMediaSize);
                dataFields.Add(DataFieldConstant.PT_MEMORY_DEVICE_Size);
                dataFields.Add(DataFieldConstant.PT_PORTABLE_BATTERY_Present);
                dataFields.Add(DataFieldConstant.PT_VPRO_VERIFICATION_TABLE_vPro);
                dataFields.Add(DataFieldConstant.PT_AMT_INFORMATION_TABLE_AMTEnabled);
            }
            else if (inventoryType == InventoryTypeConstant.AMTEventLog)
            {
                dataFields.Add(DataFieldConstant.AMT_WatchDog_Log);
            }
            else if (inventoryType == InventoryTypeConstant.AMT3PDS)
            {
                dataFields.Add(DataFieldConstant.AMT_3PDS_DATA);
            }
            else if (inventoryType == InventoryTypeConstant.AMTWatchDogAgent)
            {
                dataFields.Add(DataFieldConstant.ITD_Service_Agent);
                dataFields.Add(DataFieldConstant.ITD_Advanced_Agent);
                dataFields.Add(DataFieldConstant.ITD_AntiVirus_Agent);
                dataFields.Add(DataFieldConstant.ITD_Firewall_Agent);
                dataFields.Add(DataFieldConstant.ITD_AntiSpyware_Agent);
            }
            else if (inventoryType == InventoryTypeConstant.AMTSystem)
            {
                dataFields.Add(DataFieldConstant.PowerState);
            }
            else if (inventoryType == InventoryTypeConstant.AMTGeneralInfo)
            {
                dataFields.Add(DataFieldConstant.AMT_SKU);
            }
            else
            {
                return InventoryQueryResult.InventoryTypeNotSupport;
            }

            return InventoryQueryResult.Succeed;
        }

        public override InventoryQueryResult QueryInventoryType(BelteTix.QueryProvider.InventoryQueryContext context,
                                              string inventoryType,
                                              ref Hashtable inventoryValue)
        {
            // The system is fetched from the context on each call, so this call works on whatever
            // object the context currently holds.
            AmtSystem computer = (AmtSystem)context.GetProperty(QueryContextContant.AMTSystem);
            // The ref table is replaced before dispatch. On a Failed return the caller still gets
            // a table holding any entries added before the exception.
            inventoryValue = new Hashtable();

            if (inventoryType == InventoryTypeConstant.AMTHardwareAsset)
            {
                try
                {
                    // The computer system block is skipped when the call returns null, leaving its
                    // four keys absent while the remaining assets are still read.
                    AmtHardwareComputerSystem comsyst = computer.Assets.GetComputerSystem();
                    if (comsyst != null)
                    {
                        // The UUID is upper-cased and trimmed. Null manufacturer and product
                        // strings are stored as empty strings, so each of these keys holds a
                        // string.
                        inventoryValue.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_UUID, comsyst.UUID.ToString().ToUpper().Trim());
                        inventoryValue.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_Manufacture, comsyst.Manufacturer == null ? string.Empty : comsyst.Manufacturer);
                        inventoryValue.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_Product, comsyst.Product == null ? string.Empty : comsyst.Product);
                        inventoryValue.Add(DataFieldConstant.ChassisTypes, comsyst.ChassisPackageType.ToString());
                    }

                    // Only the first processor the system reports is recorded.
                    AmtHardwareProcessor processsor = computer.Assets.GetProcessors()[0];
                    if (processsor != null)
                    {
                        inventoryValue.Add(DataFieldConstant.PT_PROCESSOR_Manufacture, processsor.Manufacturer == null ? string.Empty : processsor.Manufacturer);
                        inventoryValue.Add(DataFieldConstant.PT_PROCESSOR_Version, processsor.Version == null ? string.Empty : processsor.Version);
                        inventoryValue.Add(DataFieldConstant.PT_PROCESSOR_ID, processsor.ID.ToString());
                    }

                    // Sizes of all media devices are summed into a ulong, and their trimmed serial
                    // numbers are joined, each followed by ";". Example: devices of size 500 and
                    // 250 with serials " A1 " and "B2" store "750" and "A1;B2;". A null array
                    // stores "0" and an empty string.
                    AmtHardwareMediaDevice[] mediaDevices = computer.Assets.GetMediaDevices();
                    ulong mediaDeviceSize = 0;
                    string mediaSerialNumbers = string.Empty;
                    if (mediaDevices != null)
                    {
                        foreach (AmtHardwareMediaDevice mediaDevice in mediaDevices)
                        {
                            mediaDeviceSize += mediaDevice.MaxMediaSize;
                            mediaSerialNumbers = mediaSerialNumbers + mediaDevice.SerialNumber.Trim() + ";";
                        }
                    }

                    inventoryValue.Add(DataFieldConstant.PT_MEDIA_DEVICE_MaxMediaSize, mediaDeviceSize.ToString());
                    inventoryValue.Add(DataFieldConstant.PT_MEDIA_SERIALNUMBERS, mediaSerialNumbers.ToString());

                    // Module sizes are summed in the same way, and a null array stores "0".
                    AmtHardwareMemoryModule[] memoryModules = computer.Assets.GetMemoryModules();
                    ulong memoryModuleSize = 0;
                    if (memoryModules != null)
                    {
                        foreach (AmtHardwareMemoryModule memoryModule in memoryModules)
                        {
                            memoryModuleSize += memoryModule.Size;
                        }
                    }

                    inventoryValue.Add(DataFieldConstant.PT_MEMORY_DEVICE_Size, memoryModuleSize.ToString());

                    AmtHardwareBattery[] batteries = computer.Assets.GetBatteries();
                    // bool.ToString stores "True" or "False". Only the first battery's
                    // manufacturer and name are kept. With no batteries those two keys are absent
                    // rather than empty.
                    if (batteries != null && batteries.Length > 0)
                    {
                        inventoryValue.Add(DataFieldConstant.PT_PORTABLE_BATTERY_Present, true.ToString());
                        inventoryValue.Add(DataFieldConstant.PT_PORTABLE_BATTERY_Manufacturer, batteries[0].Manufacturer == null ? string.Empty : batteries[0].Manufacturer);
                        inventoryValue.Add(DataFieldConstant.PT_PORTABLE_BATTERY_DeviceName, batteries[0].DeviceName == null ? string.Empty : batteries[0].DeviceName);
                    }
                    else
                    {
                        inventoryValue.Add(DataFieldConstant.PT_PORTABLE_BATTERY_Present, false.ToString());
                    }
                }
                catch (Exception)
                {
                    // An exception from any asset call ends the whole type with Failed.
                    return InventoryQueryResult.Failed;
                }
            }
            else if (inventoryType == InventoryTypeConstant.AMTWatchDogAgent)
            {
                // This branch has no try, so an exception from the agent call reaches the caller
                // of QueryInventoryType.
                AmtWatchdogAgent[] watchdogs = computer.Watchdog.GetAgents();

                // The five agent keys are pre-filled with empty strings, so each key exists even
                // when its agent is absent. The matches below can then overwrite a key through the
                // indexer instead of calling Add.
                inventoryValue.Add(DataFieldConstant.ITD_Service_Agent, string.Empty);
                inventoryValue.Add(DataFieldConstant.ITD_Firewall_Agent, string.Empty);
                inventoryValue.Add(DataFieldConstant.ITD_AntiVirus_Agent, string.Empty);
                inventoryValue.Add(DataFieldConstant.ITD_AntiSpyware_Agent, string.Empty);
                inventoryValue.Add(DataFieldConstant.ITD_Advanced_Agent, string.Empty);

                if (watchdogs != null)
                {
                    foreach (AmtWatchdogAgent agent in watchdogs)
                    {
                        // The state is cast from one WatchdogState enum to the other, which relies
                        // on their underlying numeric values lining up.
                        ITDAgentComplianceObject agentItem = new ITDAgentComplianceObject()
                        {
                            AgentId = agent.AgentId.ToString(),
                            Description = agent.Description,
                            HeartbeatTime = agent.HeartbeatTime,
                            StartupTime = agent.StartupTime,
                            State = (Helper.DataObject.WatchdogState)agent.State,
                        };
                        // Agent ids are compared case-insensitively against the known watchdog
                        // ids. A matching agent's serialised record replaces the empty
                        // placeholder, and a later agent with the same id replaces it again.
                        if (string.Compare(agent.AgentId.ToString(), AgentPresence.ItdServiceWatchdog, true) == 0)
                        {
                            inventoryValue[DataFieldConstant.ITD_Service_Agent] = ComplianceBaseObject.Serialize(agentItem);
                        }
                        else if (string.Compare(agent.AgentId.ToString(), AgentPresence.ItdFirewallWatchdog, true) == 0)
                        {
                            inventoryValue[DataFieldConstant.ITD_Firewall_Agent] = ComplianceBaseObject.Serialize(agentItem);
                        }
                        else if (string.Compare(agent.AgentId.ToString(), AgentPresence.ItdAntiVirusWatchdog, true) == 0)
                        {
                            inventoryValue[DataFieldConstant.ITD_AntiVirus_Agent] = ComplianceBaseObject.Serialize(agentItem);
                        }
                        else if (string.Compare(agent.AgentId.ToString(), AgentPresence.ItdAntiSpywareWatchdog, true) == 0)
                        {
                            inventoryValue[DataFieldConstant.ITD_AntiSpyware_Agent] = ComplianceBaseObject.Serialize(agentItem);
                        }
                        else
                        {
                            // An agent that matches none of the four known ids is stored under its
                            // own id string as the key.
                            inventoryValue.Add(agentItem.AgentId, ComplianceBaseObject.Serialize(agentItem));
                        }
                    }
                }
            }
            else if (inventoryType == InventoryTypeConstant.AMTEventLog)
            {
                AmtEvent[] eventlogs = computer.Events.GetEventLog(false);

                AMTEventLogComplianceObject eventCollect = new AMTEventLogComplianceObject();
                eventCollect.EventlogList = new ArrayList();
                // A null or empty log is reported as Failed rather than as an empty collection.
                if (eventlogs != null && eventlogs.Length > 0)
                {
                    try
                    {
                        for (int i = 0; i < eventlogs.Length; i++)
                        {

                            // Only entries whose sensor type is "System event" or "OS critical
                            // stop", compared case-insensitively, produce log items. All other
                            // entries are passed over.
                            if (string.Compare(eventlogs[i].EventSensorTypeStr, "System event", true) == 0)
                            {

                                ITDEventLogEntry logItem = new ITDEventLogEntry();
                                // weakUUID is the 13 characters that end one position before the
                                // first "..." in the detail text. Example: if "..." starts at
                                // index 40, the substring starts at 26 and covers indexes 26 to
                                // 38. If the detail has no "..." or has it before index 14,
                                // Substring throws and the whole event log query returns Failed.
                                logItem.weakUUID = eventlogs[i].EventDetailStr.Substring(eventlogs[i].EventDetailStr.IndexOf("...") - 14, 13);
                                logItem.eventtype = eventlogs[i].EventTypesStr;
                                logItem.eventdetail = eventlogs[i].EventDetailStr;
                                logItem.date = GetLogTime(computer, eventlogs[i]);
                                logItem.eventdata = eventlogs[i].EventDataStr;
                                // The timestamp's ticks serve as the entry ID, so two events with
                                // the same timestamp share an ID.
                                logItem.ID = eventlogs[i].TimeStamp.Ticks;
                                // System events whose weakUUID is not part of any of the four
                                // known watchdog ids are dropped, with both sides upper-cased
                                // before the containment test. The continue cannot skip an OS
                                // critical stop entry, because an entry that equals "System event"
                                // cannot also equal that type.
                                if (!AgentPresence.ItdServiceWatchdog.ToUpper().Contains(logItem.weakUUID.ToUpper())
                                    && !AgentPresence.ItdFirewallWatchdog.ToUpper().Contains(logItem.weakUUID.ToUpper())
                                    && !AgentPresence.ItdAntiVirusWatchdog.ToUpper().Contains(logItem.weakUUID.ToUpper())
                                    && !AgentPresence.ItdAntiSpywareWatchdog.ToUpper().Contains(logItem.weakUUID.ToUpper()))
                                {
                                    continue;
                                }
                                logItem.statechange = GetWatchdogState(eventlogs[i]);
                                // Only an Expired state is Critical. Every other state, including
                                // the Disabled fallback of GetWatchdogState, is OK.
                                logItem.eventseverity = logItem.statechange == WatchdogState.Expired ? EventSeverity.Critical : EventSeverity.OK;
                                bool ignoreFlag = false;
                                // An expiry from a watchdog other than the service watchdog is
                                // dropped when the service watchdog also expired nearby. So when
                                // both expire together, only the service expiry is kept.
                                if (logItem.statechange == WatchdogState.Expired && !AgentPresence.ItdServiceWatchdog.ToUpper().Contains(logItem.weakUUID.ToUpper()))
                                {
                                    // The window spans up to four entries on each side of i,
                                    // clamped to the array. Example: i = 2 in a 5-entry log scans
                                    // indexes 0 to 4, and i = 10 in a 12-entry log scans 6 to 11.
                                    // Entry i sits in the window but cannot match, since it was
                                    // already shown not to be the service watchdog.
                                    int foreIndex = (i - 4 < 0 ? 0 : i - 4);
                                    int postIndex = (i + 4 > eventlogs.Length - 1) ? eventlogs.Length - 1 : i + 4;
                                    for (int j = foreIndex; j <= postIndex; j++)
                                    {
                                        if (string.Compare(eventlogs[j].EventSensorTypeStr, "System event", true) == 0)
                                        {
                                            // Uses the same 13-character extraction as above. A
                                            // neighbouring System event without a usable "..."
                                            // throws here and fails the whole query.
                                            string temp_strUUID = eventlogs[j].EventDetailStr.Substring(eventlogs[j].EventDetailStr.IndexOf("...") - 14, 13);
                                            if (AgentPresence.ItdServiceWatchdog.ToUpper().Contains(temp_strUUID.ToUpper()) && GetWatchdogState(eventlogs[j]) == WatchdogState.Expired)
                                            {
                                                DateTime otherTime = GetLogTime(computer, eventlogs[j]);
                                                // Both times pass through GetLogTime, so they share
                                                // one time base. Suppression needs a gap strictly
                                                // under 60 seconds either way: 59.9 s apart
                                                // suppresses, exactly 60 s does not.
                                                double difference = (otherTime - logItem.date).TotalSeconds;
                                                if (difference < 60 && difference > -60)
                                                {
                                                    ignoreFlag = true;
                                                }
                                            }

                                        }
                                    }
                                }

                                if (!ignoreFlag)
                                {
                                    eventCollect.EventlogList.Add(logItem);
                                }
                            }
                            if (string.Compare(eventlogs[i].EventSensorTypeStr, "OS critical stop", true) == 0)
                            {
                                ITDEventLogEntry logItem = new ITDEventLogEntry();
                                // These entries are not matched against watchdog ids. They get a
                                // fixed weakUUID, always have Error severity, and leave
                                // statechange unset.
                                logItem.weakUUID = "00000000-0000";
                                logItem.eventtype = eventlogs[i].EventTypesStr;
                                logItem.eventdetail = eventlogs[i].EventDetailStr;
                                logItem.date = GetLogTime(computer, eventlogs[i]);
                                logItem.ID = eventlogs[i].TimeStamp.Ticks;
                                logItem.eventdata = eventlogs[i].EventDataStr;
                                logItem.eventseverity = EventSeverity.Error;
                                eventCollect.EventlogList.Add(logItem);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // An exception anywhere in the loop fails the whole type, and no partial
                        // list is serialised.
                        return InventoryQueryResult.Failed;
                    }
                }
                else
                {
                    return InventoryQueryResult.Failed;
                }

                // The collection is serialised into one string under the watchdog log field. Its
                // list is empty when every entry was filtered out.
                string value = ComplianceBaseObject.Serialize(eventCollect);
                inventoryValue.Add(DataFieldConstant.AMT_WatchDog_Log, value);
            }
            else if (inventoryType == InventoryTypeConstant.AMT3PDS) { }
            else if (inventoryType == InventoryTypeConstant.AMTSystem)
            {
                try
                {
                    // Three keys are stored, although EnumerateDataFields lists only power state
                    // for this type. The UUID here is stored as ToString gives it, without the
                    // upper-casing and trimming of the asset branch.
                    inventoryValue.Add(DataFieldConstant.PowerState, computer.Remote.GetSystemPowerState().ToString());
                    inventoryValue.Add(DataFieldConstant.HostName, computer.HostName);
                    inventoryValue.Add(DataFieldConstant.MachineID, computer.Assets.GetComputerSystem().UUID.ToString());
                }
                catch (Exception)
                {
                    return InventoryQueryResult.Failed;
                }
            }
            else if (inventoryType == InventoryTypeConstant.AMTGeneralInfo)
            {
                // This branch has no try, so an exception from the version call reaches the
                // caller.
                FirmwareVersionType[] versions = computer.Info.GetVersions();
                // If the list is null, or no entry's description equals "Sku" under a
                // case-sensitive comparison, the string form of the default AMTSKU value is
                // stored.
                AMTSKU sku = default(AMTSKU);
                if (versions != null)
                {
                    foreach (FirmwareVersionType version in versions)
                    {
                        if (string.Compare(version.Description, "Sku") == 0)
                        {
                            string skuStr = version.Version;
                            sku = Utils.ParseAmtSku(skuStr);
                            // The first matching firmware entry wins, and later ones are ignored.
                            break;
                        }
                    }
                }

                inventoryValue.Add(DataFieldConstant.AMT_SKU, sku.ToString());
            }
            else
            {
                return InventoryQueryResult.InventoryTypeNotSupport;
            }

            return InventoryQueryResult.Succeed;
        }

        public override InventoryQueryResult QueryDataField(BelteTix.QueryProvider.InventoryQueryContext context,
                                                            string inventoryType,
                                                            string dataField,
                                                            ref string dataValue)
        {
            AmtSystem computer = (AmtSystem)context.GetProperty(QueryContextContant.AMTSystem);

            if (inventoryType == InventoryTypeConstant.AMTHardwareAsset)
            {
                // Seven hardware fields are answered, each by fresh calls on the system. Any other
                // hardware field, including UUID and battery presence, returns
                // DataFieldNotSupport.
                if (dataField == DataFieldConstant.PT_COMPUTER_SYSTEM_Manufacture)
                {
                    // Unlike QueryInventoryType, a null manufacturer or product string is passed
                    // through as null.
                    dataValue = computer.Assets.GetComputerSystem().Manufacturer;
                }
                else if (dataField == DataFieldConstant.PT_COMPUTER_SYSTEM_Product)
                {
                    dataValue = computer.Assets.GetComputerSystem().Product;
                }
                else if (dataField == DataFieldConstant.PT_PROCESSOR_Manufacture)
                {
                    // Each processor field makes its own GetProcessors call and reads the first
                    // element.
                    dataValue = computer.Assets.GetProcessors()[0].Manufacturer;
                }
                else if (dataField == DataFieldConstant.PT_PROCESSOR_Version)
                {
                    dataValue = computer.Assets.GetProcessors()[0].Version;
                }
                else if (dataField == DataFieldConstant.PT_PROCESSOR_ID)
                {
                    dataValue = computer.Assets.GetProcessors()[0].ID.ToString();
                }
                else if (dataField == DataFieldConstant.PT_MEMORY_DEVICE_Size)
                {
                    // Module sizes are summed into a ulong as in QueryInventoryType and returned
                    // as a decimal string.
                    AmtHardwareMemoryModule[] memoryModules = computer.Assets.GetMemoryModules();
                    ulong memoryModuleSize = 0;
                    foreach (AmtHardwareMemoryModule memoryModule in memoryModules)
                    {
                        memoryModuleSize += memoryModule.Size;
                    }

                    dataValue = memoryModuleSize.ToString();
                }
                else if (dataField == DataFieldConstant.PT_MEDIA_DEVICE_MaxMediaSize)
                {
                    AmtHardwareMediaDevice[] mediaDevices = computer.Assets.GetMediaDevices();
                    ulong mediaDeviceSize = 0;
                    foreach (AmtHardwareMediaDevice mediaDevice in mediaDevices)
                    {
                        mediaDeviceSize += mediaDevice.MaxMediaSize;
                    }

                    dataValue = mediaDeviceSize.ToString();
                }
                else
                {
                    return InventoryQueryResult.DataFieldNotSupport;
                }
            }
            else if (inventoryType == InventoryTypeConstant.AMTEventLog)
            {
                // Accepts both the system log and the watchdog log field names. Any other name
                // returns DataFieldNotSupport.
                if (!(dataField == DataFieldConstant.AMT_System_Log || dataField == DataFieldConstant.AMT_WatchDog_Log))
                {
                    return InventoryQueryResult.DataFieldNotSupport;
                }
            }
            else if (inventoryType == InventoryTypeConstant.AMT3PDS)
            {
                if (!(dataField == DataFieldConstant.AMT_3PDS_DATA))
                {
                    return InventoryQueryResult.DataFieldNotSupport;
                }
            }
            else if (inventoryType == InventoryTypeConstant.AMTGeneralInfo)
            {
                if (!(dataField == DataFieldConstant.AMT_SKU))
                {
                    return InventoryQueryResult.DataFieldNotSupport;
                }
            }
            else
            {
                // Types with no branch here, including the system and watchdog agent types, return
                // InventoryTypeNotSupport.
                return InventoryQueryResult.InventoryTypeNotSupport;
            }

            return InventoryQueryResult.Succeed;
        }

        private static WatchdogState GetWatchdogState(AmtEvent amtEvent)
        {
            // When the event data string is longer than six characters, its last two characters
            // are parsed as a decimal byte and cast straight to WatchdogState. Example: data
            // ending in "03" yields the state whose value is 3. A non-digit ending throws
            // FormatException, which the event log loop turns into Failed.
            if(amtEvent.EventDataStr.Length>6)
                return (WatchdogState)byte.Parse(amtEvent.EventDataStr.Substring(amtEvent.EventDataStr.Length - 2));
            // Otherwise the state is read from the detail text, starting 11 characters after the
            // start of "changed to" (its 10 characters plus one). If the phrase is absent, IndexOf
            // returns -1 and the text is read from index 10 instead.
            string state = amtEvent.EventDetailStr.Substring(amtEvent.EventDetailStr.IndexOf("changed to") + 11);
            // The tests are case-sensitive against lower-cased enum names and run in this order.
            // Text containing both "expired" and "running" therefore yields Expired.
            if (state.Contains(WatchdogState.Expired.ToString().ToLower()))
            {
                return WatchdogState.Expired;
            }
            else if (state.Contains(WatchdogState.Running.ToString().ToLower()))
            {
                return WatchdogState.Running;
            }
            else if (state.Contains(WatchdogState.Stopped.ToString().ToLower()))
            {
                return WatchdogState.Stopped;
            }
            else if (state.Contains(WatchdogState.Disabled.ToString().ToLower()))
            {
                return WatchdogState.Disabled;
            }
            else if (state.Contains(WatchdogState.Unavailable.ToString().ToLower()))
            {
                return WatchdogState.Unavailable;
            }

            // Text that matches no known state name falls back to Disabled.
            return WatchdogState.Disabled;
        }
        private static DateTime GetLogTime(AmtSystem computer, AmtEvent amtEvent)
        {
            // The provisioning mode is queried on every call, which means once per kept entry and
            // again for each neighbour compared. In client control mode the timestamp is converted
            // with ToLocalTime; otherwise it is returned unchanged.
            if (computer.Info.GetProvisioningMode() == AmtGeneralInfo.ProvisioningMode.ClientControl)
            {
                return amtEvent.TimeStamp.ToLocalTime();
            }
            else
            {
                return amtEvent.TimeStamp;
            }
        }
    }
}
