/*
 * Moves chosen settings sections between the live configuration and an XML settings file.
 * ExportSettings asks ReadSection for the current values of each requested section and serializes
 * them with WriteTable. EnumerateSettingsFromFile parses a file back into the same nested
 * Hashtable shape with ReadTable. ImportSettings can first export a backup of the affected
 * sections, then hands each section to WriteSection. ReadSection and WriteSection must stay in
 * step: each section key read by one is written by the other with the same value keys and the same
 * text or Int32 form.
 */
using System;
using System.Collections;
using System.Xml;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using MelsaVex.Provider.ConfigProvider;
using ISBNetworkHealthUtility.Configuration;

namespace ISBNetworkHealthUtility.SettingManager
{
    /// <summary>
    /// Writes the chosen settings sections to a settings file and reads them back. In memory a
    /// file is a Hashtable of section key to Hashtable of value key to value (a nested Hashtable
    /// for the privilege and Security Center sections). On disk it is XML:
    /// &lt;ITDSettings&gt;&lt;Section Name=".."&gt;&lt;Value Name=".." [Type="Int32"]&gt;text&lt;/Value&gt;...&lt;/Section&gt;&lt;/ITDSettings&gt;
    /// where a Section may hold nested Sections. Values are text except the USB mask (Int32).
    /// </summary>
    public static class SettingManager
    {
        /// <summary>
        /// These are the element and attribute names of the file format. ReadTable compares element
        /// names against them with exact case, so an element spelled in other case is skipped.
        /// </summary>
        private const string RootElement = "ITDSettings";
        private const string SectionElement = "Section";
        private const string ValueElement = "Value";
        private const string NameAttribute = "Name";
        private const string TypeAttribute = "Type";
        private const string Int32Type = "Int32";

        /// <summary>
        /// Writes the current value of every section whose key is in <paramref name="sections"/>
        /// to the file at <paramref name="path"/>, replacing it.
        /// </summary>
        public static void ExportSettings(string path, Hashtable sections)
        {
            // Only the keys of sections are used; their values are ignored and replaced by the
            // current settings. Sections for which ReadSection returns null are left out, so an
            // unknown key adds nothing to the file.
            Hashtable map = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (DictionaryEntry entry in sections)
            {
                Hashtable values = ReadSection(entry.Key.ToString());
                if (values != null)
                {
                    map[entry.Key.ToString()] = values;
                }
            }

            // The document is built from scratch, and Save replaces any file at path. An empty map
            // still gives a file holding just the declaration and an empty root element.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement(RootElement);
            doc.AppendChild(root);
            WriteTable(doc, root, map);
            doc.Save(path);
        }

        /// <summary>
        /// Reads a settings file into <paramref name="map"/> (keys compared without case).
        /// Returns false when the file cannot be read or is not a settings file.
        /// </summary>
        public static bool EnumerateSettingsFromFile(string path, ref Hashtable map)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // Any failure to load or parse, such as a missing file or malformed XML, is caught
                // below and turned into false with a log entry.
                doc.Load(path);
                // A well-formed XML file whose root is not ITDSettings is refused here without a
                // log entry.
                if (doc.DocumentElement == null || doc.DocumentElement.Name != RootElement)
                {
                    return false;
                }

                // The caller's map is replaced only when ReadTable succeeds. On any false return
                // it keeps what it held, including when ReadTable throws on a bad Int32 value.
                map = ReadTable(doc.DocumentElement);
                return true;
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SettingManager", "EnumerateSettingsFromFile {0} failed: {1}", path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Applies every section in <paramref name="map"/>. When <paramref name="backupPath"/> is
        /// not empty, the current values of those sections are first written there, so the
        /// import can be undone by importing that file.
        /// </summary>
        public static void ImportSettings(ref Hashtable map, string backupPath)
        {
            // The backup is written before any section changes, using map as the list of sections.
            // It therefore holds the current values of exactly the sections this import will
            // overwrite that ReadSection knows. If writing it throws, nothing is applied.
            if (!string.IsNullOrEmpty(backupPath))
            {
                ExportSettings(backupPath, map);
            }

            // Sections are applied one at a time in Hashtable order. An exception from
            // WriteSection ends the loop, leaving earlier sections applied and later ones
            // untouched. Top-level entries that are not Hashtables, such as a stray Value element,
            // are skipped.
            foreach (DictionaryEntry entry in map)
            {
                Hashtable values = entry.Value as Hashtable;
                if (values != null)
                {
                    WriteSection(entry.Key.ToString(), values);
                }
            }
        }

        /// <summary>
        /// The current values of one section, or null when the section is unknown or has nothing
        /// configured here.
        /// </summary>
        private static Hashtable ReadSection(string key)
        {
            // Each branch fills values with string keys. Most values are text from ToString; the
            // privilege and Security Center branches nest a Hashtable, which is written as a
            // nested Section, and the USB branch stores a boxed int.
            Hashtable values = new Hashtable();
            ComplianceRuleEngine engine = ComplianceRuleEngine.GetEngine();
            if (Is(key, ExportImportSettingsDataFieldConstant.Settings_UserPrivilege))
            {
                HVPrivilegeSetting privilege = new HVPrivilegeSetting();
                Hashtable privilegeValues = new Hashtable();
                // UserMode is exported as its integer value as text, for example a member with
                // value 2 becomes "2", which WriteSection turns back into the enum with
                // Convert.ToInt32.
                privilegeValues[UserPrivilegeSubkey.UserMode] = ((int)privilege.UserMode).ToString();
                // bool.ToString gives "True" or "False", text that Convert.ToBoolean accepts again
                // on import.
                privilegeValues[UserPrivilegeSubkey.IsMyComputerChecked] = privilege.IsMyComputerChecked.ToString();
                privilegeValues[UserPrivilegeSubkey.IsMyNetworkChecked] = privilege.IsMyNetworkChecked.ToString();
                values[ExportImportSettingsDataFieldConstant.HVPrivilegeSetting] = privilegeValues;
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyComputer_DisableLocalMgmt))
            {
                values[UISubkey.IsPrivilegeSettingDisabled] = new UISetting().IsPrivilegeSettingDisabled.ToString();
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyNetwork_AdditionalSubnets))
            {
                DiscoveryScopeSettings scope = new DiscoveryScopeSettings();
                values[DiscoveryScopeSubkey.IsAdditionalScanEnabled] = scope.IsAdditionalScanEnabled.ToString();
                ArrayList ranges = scope.GetDiscoveryScopes();
                // With no stored ranges, ScanRange is left out, and importing the section then
                // keeps the ranges already configured.
                if (ranges != null && ranges.Count > 0)
                {
                    // The Settings page edits only the first range, so only that one is carried.
                    DiscoveryRange range = (DiscoveryRange)ranges[0];
                    values[DiscoveryScopeSubkey.ScanRange] = range.StartIP + " " + range.EndIP;
                }
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyNetwork_MonitorMSBackupRestoreCheckEnabled))
            {
                bool bEnabled = false;
                // The engine reports through ref parameters, and the initial false or 0 is what
                // gets exported if it leaves them unchanged.
                engine.GetIMSCheckEnabled(ref bEnabled);
                values[ComplianceRuleSubkey.BackupCheckEnabled] = bEnabled.ToString();
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyNetwork_SecurityCenterList))
            {
                bool bAutoUpdate = false, bFirewall = false, bAntiVirus = false, bAntiSpyware = false;
                engine.GetSecurityRule(ref bAutoUpdate, ref bFirewall, ref bAntiVirus, ref bAntiSpyware);
                Hashtable rule = new Hashtable();
                rule[ComplianceRuleSubkey.AutoUpdate] = bAutoUpdate.ToString();
                rule[ComplianceRuleSubkey.Firewall] = bFirewall.ToString();
                rule[ComplianceRuleSubkey.AntiVirus] = bAntiVirus.ToString();
                rule[ComplianceRuleSubkey.AntiSpyware] = bAntiSpyware.ToString();
                values[ExportImportSettingsDataFieldConstant.SecurityCenterComplianceRule] = rule;
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyNetwork_HDFreeSpaceThreshold))
            {
                int nPercent = 0;
                engine.GetHdSpaceUtilizeRule(ref nPercent);
                values[ComplianceRuleSubkey.PercentFreeSpace] = nPercent.ToString();
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking))
            {
                // The import page reads the mask back as a boxed Int32.
                values[USBBlockingsSubkey.BlockMask] = unchecked((int)new IntelUSBProvider().GetBlockPolicy());
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor))
            {
                SATConfiguration sat = SATConfiguration.GetConfiguration();
                // A missing configuration object, or one of another type, returns null so the
                // section is left out of the export.
                SecurityAppMonitorConfigDataObject shm = (sat == null) ? null : sat.GetSecurityAppMonitorConfiguration() as SecurityAppMonitorConfigDataObject;
                if (shm == null)
                {
                    return null;
                }
                // Stored as the text from BaseDataObject.Serialize, which WriteSection feeds to
                // BaseDataObject.Deserialize with the same type.
                values[ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor] = BaseDataObject.Serialize(shm);
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.MyComputer_PowerUsage))
            {
                PowerUsageConfigDataObject power = new PowerUsageProvider().GetConfiguration(null) as PowerUsageConfigDataObject;
                if (power == null)
                {
                    return null;
                }
                // Only the business hours definition is carried, as the text from
                // HVBizHourDef.Serialize, and import rebuilds a PowerUsageConfigDataObject around
                // it.
                values[BusinessHoursSubkey.HVBizHourDefStream] = HVBizHourDef.Serialize(power.bhDef);
            }
            else
            {
                return null;
            }
            return values;
        }

        /// <summary>
        /// Stores one section's values through the same settings, engine and providers the
        /// Settings and My Computer pages use.
        /// </summary>
        private static void WriteSection(string key, Hashtable values)
        {
            // Mirrors ReadSection branch by branch. A key that matches no branch falls through and
            // changes nothing.
            ComplianceRuleEngine engine = ComplianceRuleEngine.GetEngine();
            if (Is(key, ExportImportSettingsDataFieldConstant.Settings_UserPrivilege))
            {
                Hashtable privilegeValues = values[ExportImportSettingsDataFieldConstant.HVPrivilegeSetting] as Hashtable;
                HVPrivilegeSetting privilege = new HVPrivilegeSetting();
                privilege.UserMode = (HVPUserMode)Convert.ToInt32(privilegeValues[UserPrivilegeSubkey.UserMode]);
                // As on the Settings page, the owner is the current user, stored in lower case.
                privilege.SB_Owner = ISBNHUUtility.GetCurrentLogonUserName().ToLower();
                privilege.IsMyComputerChecked = Convert.ToBoolean(privilegeValues[UserPrivilegeSubkey.IsMyComputerChecked]);
                privilege.IsMyNetworkChecked = Convert.ToBoolean(privilegeValues[UserPrivilegeSubkey.IsMyNetworkChecked]);
                // Importing this section marks the privilege setting as active, whatever state it
                // had on the exporting machine.
                privilege.IsPrivilegeActived = true;
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyComputer_DisableLocalMgmt))
            {
                new UISetting().IsPrivilegeSettingDisabled = Convert.ToBoolean(values[UISubkey.IsPrivilegeSettingDisabled]);
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyNetwork_AdditionalSubnets))
            {
                DiscoveryScopeSettings scope = new DiscoveryScopeSettings();
                string strRange = values[DiscoveryScopeSubkey.ScanRange] as string;
                if (!string.IsNullOrEmpty(strRange))
                {
                    string[] ends = strRange.Split(' ');
                    DiscoveryRange range = new DiscoveryRange();
                    range.StartIP = ends[0];
                    range.EndIP = ends[ends.Length - 1];
                    // The file carries no source address, so the range is given 0.0.0.0.
                    range.SourceIP = "0.0.0.0";
                    ArrayList ranges = new ArrayList();
                    ranges.Add(range);
                    scope.SetDiscoveryScopes(ranges);
                }
                scope.IsAdditionalScanEnabled = Convert.ToBoolean(values[DiscoveryScopeSubkey.IsAdditionalScanEnabled]);
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyNetwork_MonitorMSBackupRestoreCheckEnabled))
            {
                // The value is converted with ToString first, so a missing BackupCheckEnabled
                // value does not read as false; the call on it throws and ends the import.
                engine.SetIMSCheckEnabled(Convert.ToBoolean(values[ComplianceRuleSubkey.BackupCheckEnabled].ToString()));
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyNetwork_SecurityCenterList))
            {
                // A rule missing from the file is not monitored.
                Hashtable rule = values[ExportImportSettingsDataFieldConstant.SecurityCenterComplianceRule] as Hashtable;
                engine.SetSecurityRule(Convert.ToBoolean(rule[ComplianceRuleSubkey.AutoUpdate]),
                                       Convert.ToBoolean(rule[ComplianceRuleSubkey.Firewall]),
                                       Convert.ToBoolean(rule[ComplianceRuleSubkey.AntiVirus]),
                                       Convert.ToBoolean(rule[ComplianceRuleSubkey.AntiSpyware]));
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.Settings_MyNetwork_HDFreeSpaceThreshold))
            {
                // The percent comes back as text, for example "15" gives 15. Text that is not a
                // whole number makes Convert.ToInt32 throw.
                engine.SetHdSpaceUtilizeRule(Convert.ToInt32(values[ComplianceRuleSubkey.PercentFreeSpace].ToString()));
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking))
            {
                // Convert.ToInt32 accepts both the boxed int that ReadTable gives for Type="Int32"
                // and plain text. The unchecked cast restores the full uint mask, for example
                // 0x80000001 is exported as -2147483647 and comes back as 0x80000001.
                new IntelUSBProvider().SetBlockPolicy(unchecked((uint)Convert.ToInt32(values[USBBlockingsSubkey.BlockMask])), 1u);
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor))
            {
                SecurityAppMonitorConfigDataObject shm = BaseDataObject.Deserialize(typeof(SecurityAppMonitorConfigDataObject), values[ExportImportSettingsDataFieldConstant.MyComputer_SecurityAppMonitor] as string) as SecurityAppMonitorConfigDataObject;
                // A non-zero result means the configuration refused the settings. Throwing ends
                // ImportSettings before any later section is applied.
                if (SATConfiguration.GetConfiguration().SetSecurityAppMonitorConfiguration(String.Empty, String.Empty, shm) != 0)
                {
                    throw new InvalidOperationException("Software health monitor settings were not accepted");
                }
            }
            else if (Is(key, ExportImportSettingsDataFieldConstant.MyComputer_PowerUsage))
            {
                PowerUsageConfigDataObject power = new PowerUsageConfigDataObject();
                power.bhDef = HVBizHourDef.Deserialize(typeof(HVBizHourDef), values[BusinessHoursSubkey.HVBizHourDefStream] as string) as HVBizHourDef;
                // As above, a non-zero result from the provider throws and stops the remaining
                // sections.
                if (new PowerUsageProvider().SetConfiguration(null, power) != 0)
                {
                    throw new InvalidOperationException("Power usage settings were not accepted");
                }
            }
        }

        private static bool Is(string key, string sectionKey)
        {
            // Passing true as the third argument makes string.Compare ignore case, using the
            // current culture.
            return string.Compare(key, sectionKey, true) == 0;
        }

        /// <summary>
        /// Works recursively: a Hashtable value becomes a Section holding its own children, and
        /// anything else becomes a Value holding the text of Convert.ToString. Only int values get
        /// Type="Int32" so that ReadTable restores them as int; every other type, such as bool,
        /// reads back as text.
        /// </summary>
        private static void WriteTable(XmlDocument doc, XmlElement parent, Hashtable table)
        {
            foreach (DictionaryEntry entry in table)
            {
                Hashtable nested = entry.Value as Hashtable;
                XmlElement element = doc.CreateElement(nested != null ? SectionElement : ValueElement);
                element.SetAttribute(NameAttribute, entry.Key.ToString());
                if (nested != null)
                {
                    WriteTable(doc, element, nested);
                }
                else
                {
                    if (entry.Value is int)
                    {
                        element.SetAttribute(TypeAttribute, Int32Type);
                    }
                    element.InnerText = Convert.ToString(entry.Value);
                }
                parent.AppendChild(element);
            }
        }

        private static Hashtable ReadTable(XmlElement parent)
        {
            // Keys are compared without case, so WriteSection finds its values whatever case the
            // file uses for names.
            Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                // Comments, whitespace and other non-element nodes are skipped, and elements named
                // other than Section or Value are also ignored below.
                if (element == null)
                {
                    continue;
                }
                // If two elements have the same name, the later one replaces the earlier in the
                // table.
                string name = element.GetAttribute(NameAttribute);
                if (element.Name == SectionElement)
                {
                    table[name] = ReadTable(element);
                }
                else if (element.Name == ValueElement)
                {
                    if (element.GetAttribute(TypeAttribute) == Int32Type)
                    {
                        // Convert.ToInt32 throws on text that is not a number, which
                        // EnumerateSettingsFromFile turns into false.
                        table[name] = Convert.ToInt32(element.InnerText);
                    }
                    else
                    {
                        table[name] = element.InnerText;
                    }
                }
            }
            return table;
        }
    }
}
