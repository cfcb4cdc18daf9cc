/*
 * Checks the data objects that carry monitoring results. Compliance reports are serialized to text
 * and read back by type, and event objects go to and from the string passed from service to tray
 * program. Business-hour, power and AMT event log objects turn their records into
 * ISBNHUMessageInfo lists. The power tests build an HVBizHourDef, wrap it in a
 * PowerUsageConfigDataObject and feed times through HVPowerOnTimesLogDataObject.UpdateRecord,
 * whose per-day minutes are then traced.
 */
using System;
using System.Collections;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Event;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Provider.Event;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.DataObject
{
    public class DataObjectTests
    {
        [Fact]
        public void SecurityAppMonitorReportSurvivesTheQueryTableAndAnswersByGuid()
        {
            SecurityAppMonitorComplianceObject report = new SecurityAppMonitorComplianceObject();
            // The version set here must survive the round trip and is checked after deserializing.
            report.SetVersion(ComplianceBaseObject.VERSION_1_0);
            report.appMonitorConfig = new SecurityAppMonitorConfigDataObject();
            report.appMonitorConfig.Firewall = new MonitoredProcessInfo { strGUID = "ab-12", bIsSelected = true };
            // The mapping holds the GUID in upper case while the config uses ab-12, so
            // GetApplicationInfoFromUUID must match without regard to case.
            report.appMonitorMappingTable = new ArrayList { new AppMonitorMapping { strGUID = "AB-12", strFriendlyName = "Wall", appType = ApplicationType.Firewall } };
            ISBNHUMessageInfo msg = new ISBNHUMessageInfo { id = "42", datetime = new DateTime(2024, 3, 1, 8, 30, 0), eventSeverity = enumEventSeverity.Warning, messageInfoID = "SHM_POLICY_CHANGE" };
            msg.messageInfoParameters.Add("SoftwareHealthMonitor");
            report.msgInfoList = new ArrayList { msg };

            // Deserialize picks the concrete type from the text; as gives null if another type
            // came back, which the NotNull check catches.
            SecurityAppMonitorComplianceObject back = ComplianceBaseObject.Deserialize(ComplianceBaseObject.Serialize(report)) as SecurityAppMonitorComplianceObject;

            Assert.NotNull(back);
            Assert.Equal(ComplianceBaseObject.VERSION_1_0, back.GetVersion());
            Assert.True(back.appMonitorConfig.Firewall.bIsSelected);
            string name;
            ApplicationType type;
            Assert.True(back.GetApplicationInfoFromUUID(back.appMonitorConfig.Firewall.strGUID, out name, out type));
            Assert.Equal("Wall", name);
            // Stored as Firewall and read as FIREWALL, so both names must have the same enum value
            // for the assertion to pass.
            Assert.Equal(ApplicationType.FIREWALL, type);
            Assert.False(back.GetApplicationInfoFromUUID("cd-34", out name, out type));
            // A GUID with no mapping returns false and sets type to NONE.
            Assert.Equal(ApplicationType.NONE, type);
            ISBNHUMessageInfo backMsg = (ISBNHUMessageInfo)back.GetMessageList()[0];
            Assert.Equal(msg.datetime, backMsg.datetime);
            Assert.Equal(enumEventSeverity.Warning, backMsg.eventSeverity);
            Assert.Equal("SoftwareHealthMonitor", backMsg.messageInfoParameters[0]);
        }

        /// <summary>
        /// Well-formed XML of another type, text that is not XML and an empty string all give null
        /// rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("<HVBizHourDef />")]
        [InlineData("not xml")]
        [InlineData("")]
        public void TextThatIsNoComplianceObjectGivesNull(string text)
        {
            Assert.Null(ComplianceBaseObject.Deserialize(text));
        }

        [Fact]
        public void EventSurvivesTheTripFromServiceToTrayProgram()
        {
            ISBNHUEventInfo info = new ISBNHUEventInfo();
            info.eventType = ISBNHUEventType.SecurityEvent;
            info.eventInfoID = "SHM_POLICY_CHANGE";
            info.eventSeverity = enumEventSeverity.Warning;
            // The parameters include a colon and the XML characters <, > and &, which must come
            // back unchanged.
            info.eventInfoParameters.Add("ID:APP_STOP");
            info.eventInfoParameters.Add("a <b> & c");
            info.url = "host1";
            info.srcIps.Add("127.0.0.1");
            info.flag = 1;

            string text = ISBNHUEventInfo.ToEventString(ISBNHUEventType.SecurityEvent, info);
            // The type passed here differs from the one encoded, yet the result has SecurityEvent:
            // the type comes from the text, not from this argument.
            ISBNHUEventInfo back = ISBNHUEventInfo.ToEventObject(ISBNHUEventType.SecurityAppNotificationEvent, text);

            Assert.True(back.isValid);
            Assert.Equal(ISBNHUEventType.SecurityEvent, back.eventType);
            Assert.Equal("SHM_POLICY_CHANGE", back.eventInfoID);
            Assert.Equal(enumEventSeverity.Warning, back.eventSeverity);
            Assert.Equal(new object[] { "ID:APP_STOP", "a <b> & c" }, back.eventInfoParameters.ToArray());
            Assert.Equal("host1", back.url);
            Assert.Equal("127.0.0.1", back.srcIps[0]);
            Assert.Equal(1, back.flag);
            // An XML element of the wrong kind and text that is not XML both give an object with
            // isValid false instead of an exception.
            Assert.False(ISBNHUEventInfo.ToEventObject(ISBNHUEventType.USBNotificationEvent, "<Other/>").isValid);
            Assert.False(ISBNHUEventInfo.ToEventObject(ISBNHUEventType.USBNotificationEvent, "garbage").isValid);
        }

        [Theory]
        [InlineData("DISK_CLSID", enumEventSeverity.Warning)]
        [InlineData("USB_MONITORING_FAILURE", enumEventSeverity.Error)]
        [InlineData("POLICY_DISABLE_CHANGED", enumEventSeverity.Warning)]
        [InlineData("POLICY_ENABLED", enumEventSeverity.Information)]
        public void EventSeverityFollowsTheEventId(string id, enumEventSeverity expected)
        {
            // For USB notifications the severity follows the id: the monitoring failure id is
            // Error, DISK_CLSID and the policy-disable id are Warning, and the policy-enabled id
            // is Information.
            Assert.Equal(expected, ISBNHUEventInfo.GetEventSeverityByID(ISBNHUEventType.USBNotificationEvent, id));
        }

        [Theory]
        [InlineData(HVBizHourType.NormalBusinessHour, DayOfWeek.Friday, true, 9, 17)]
        [InlineData(HVBizHourType.NormalBusinessHour, DayOfWeek.Saturday, false, 9, 17)]
        [InlineData(HVBizHourType.ExtendedNormalBusinessHour, DayOfWeek.Monday, true, 7, 19)]
        [InlineData(HVBizHourType.NormalWeekendBusinessHour, DayOfWeek.Sunday, true, 9, 17)]
        public void PredefinedBusinessHoursListMondayFirst(HVBizHourType type, DayOfWeek dow, bool bizDay, int start, int end)
        {
            // For each type tested, bizDays runs from Monday at index 0 to Sunday at index 6. Days
            // outside the schedule still hold hours; for example, Saturday under
            // NormalBusinessHour is not a business day but keeps 9 to 17.
            HVBizHourDef def = new HVBizHourDef(type, 1, 7);

            Assert.Equal(DayOfWeek.Monday, def.bizDays[0].day);
            Assert.Equal(DayOfWeek.Sunday, def.bizDays[6].day);
            HVBizDef day = Array.Find(def.bizDays, d => d.day == dow);
            Assert.Equal(bizDay, day.IsBizDay);
            Assert.Equal(start, day.Start);
            Assert.Equal(end, day.End);
        }

        [Fact]
        public void PowerConfigEqualityIgnoresOnlyTheEnableToggle()
        {
            PowerUsageConfigDataObject a = new PowerUsageConfigDataObject { bhDef = new HVBizHourDef(HVBizHourType.NormalBusinessHour, 1, 7) };
            // A serialize and deserialize round trip makes b a separate copy, so changing b leaves
            // a untouched.
            PowerUsageConfigDataObject b = BaseDataObject.Deserialize(typeof(PowerUsageConfigDataObject), BaseDataObject.Serialize(a)) as PowerUsageConfigDataObject;
            b.bhDef.isEnabled = !a.bhDef.isEnabled;
            // isEnabled differs, yet Equals is true. A minute changed on bizDays[2], which is
            // Wednesday in Monday-first order, or a null bhDef, makes it false.
            Assert.True(a.Equals(b));

            b.bhDef.bizDays[2].EndMin = 30;
            Assert.False(a.Equals(b));
            b.bhDef = null;
            Assert.False(a.Equals(b));
        }

        [Fact]
        public void OnTimeIsSplitPerDayIntoBusinessAndOtherMinutes()
        {
            PowerUsageConfigDataObject config = new PowerUsageConfigDataObject { bhDef = new HVBizHourDef(HVBizHourType.NormalBusinessHour, 1, 7) };
            HVPowerOnTimesLogDataObject log = new HVPowerOnTimesLogDataObject();
            // Traced with business hours 9 to 17: Friday 16:00 to midnight is 60 business and 420
            // other minutes, Saturday and Sunday are 1440 other minutes each, and Monday up to
            // 10:00 adds 540 other and 60 business minutes.
            log.InitPowerOnTimesLog(new DateTime(2024, 1, 5, 16, 0, 0));      // Friday
            log.UpdateRecord(new DateTime(2024, 1, 8, 10, 0, 0), config);     // Monday
            // The whole gap since the last update counts as on-time: 10:00 to 12:00 adds 120
            // business minutes, giving 180 for Monday.
            log.UpdateRecord(new DateTime(2024, 1, 8, 12, 0, 0), config);

            HVPowerOnTimesRecord[] days = log.m_PmtLog.records;
            Assert.Equal(new[] { new DateTime(2024, 1, 5), new DateTime(2024, 1, 6), new DateTime(2024, 1, 7), new DateTime(2024, 1, 8) },
                Array.ConvertAll(days, r => r.date));
            Assert.Equal(new[] { 60, 0, 0, 180 }, Array.ConvertAll(days, r => r.bizOnMinutes));
            Assert.Equal(new[] { 420, 1440, 1440, 540 }, Array.ConvertAll(days, r => r.noneBizOnMinutes));
            Assert.False(days[3].isSatisfied);

            // A time earlier than the last update adds nothing and Monday stays at 180, but
            // lastUpdate still moves back to 11:00.
            log.UpdateRecord(new DateTime(2024, 1, 8, 11, 0, 0), config);     // clock set back
            Assert.Equal(180, log.m_PmtLog.records[3].bizOnMinutes);
            Assert.Equal(new DateTime(2024, 1, 8, 11, 0, 0), log.m_PmtLog.lastUpdate);
        }

        [Fact]
        public void PowerReportMessagesWarnOfMonitorOffAndDaysOutsideBusinessHours()
        {
            DateTime when = new DateTime(2024, 2, 1, 9, 0, 0);
            PowerComplianceObject report = new PowerComplianceObject();
            // Both statuses use the binary form of the time as ID; the message id is that value
            // written as an unsigned number.
            report.m_powerOnStatus = new[] {
                new PowerOnStatus { date = when, ID = when.ToBinary(), StatusId = (int)HVPowerStatusType.POWERMONITOR_OFF },
                new PowerOnStatus { date = when, ID = when.ToBinary(), StatusId = (int)HVPowerStatusType.POWERCONFIG_CHANGED } };
            report.powerComplianceSummary = new[] {
                new PowerCompliancePerDay { date = when.Date, ID = 1, IsSatisfied = true },
                new PowerCompliancePerDay { date = when.Date.AddDays(1), ID = 2, IsSatisfied = false, NonBizPowerOnMinutes = 75 } };

            ArrayList messages = report.GetMessageList();

            // There are three messages: one for each status and one for the unsatisfied day. The
            // satisfied day gives none.
            Assert.Equal(3, messages.Count);
            ISBNHUMessageInfo off = (ISBNHUMessageInfo)messages[0];
            Assert.Equal("POWERMONITOR_OFF", off.messageInfoID);
            Assert.Equal(enumEventSeverity.Warning, off.eventSeverity);
            Assert.Equal(when.ToBinary(), (long)Convert.ToUInt64(off.id));
            Assert.Equal(enumEventSeverity.Information, ((ISBNHUMessageInfo)messages[1]).eventSeverity);
            ISBNHUMessageInfo day = (ISBNHUMessageInfo)messages[2];
            Assert.Equal("POWER_NONBIZ_ON", day.messageInfoID);
            // Parameter 1 of the day message carries the non-business minutes, 75.
            Assert.Equal("75", day.messageInfoParameters[1]);
        }

        [Fact]
        public void AmtEventLogMessagesNameTheFullAgentIdOfEachProblem()
        {
            string agent = AgentPresence.ItdFirewallWatchdog;
            AMTEventLogComplianceObject log = new AMTEventLogComplianceObject();
            // Each entry holds only the first 13 characters of the agent id, lower-cased.
            log.EventlogList = new ArrayList {
                new ITDEventLogEntry { ID = 1, weakUUID = agent.Substring(0, 13).ToLower(), statechange = WatchdogState.Running, eventseverity = EventSeverity.OK },
                new ITDEventLogEntry { ID = 2, weakUUID = agent.Substring(0, 13).ToLower(), statechange = WatchdogState.Expired, eventseverity = EventSeverity.Critical },
                new ITDEventLogEntry { ID = 3, weakUUID = "00000000-0000", eventseverity = EventSeverity.Error } };

            AMTEventLogComplianceObject back = ComplianceBaseObject.Deserialize(ComplianceBaseObject.Serialize(log)) as AMTEventLogComplianceObject;
            ArrayList messages = back.GetMessageList();

            // Three entries give two messages, because the Running entry with severity OK gives
            // none. Each message id is expanded to the full agent id in its original case, and the
            // 00000000-0000 prefix comes out as a full GUID-length string.
            Assert.Equal(2, messages.Count);
            Assert.Equal(agent, ((ISBNHUMessageInfo)messages[0]).messageInfoID);
            Assert.Equal(enumEventSeverity.Critical, ((ISBNHUMessageInfo)messages[0]).eventSeverity);
            Assert.Equal("00000000-0000-0000-0000-000000000000", ((ISBNHUMessageInfo)messages[1]).messageInfoID);
            Assert.Equal(enumEventSeverity.Error, ((ISBNHUMessageInfo)messages[1]).eventSeverity);
        }
    }
}
