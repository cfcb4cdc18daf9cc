/*
 * Checks the PowerUsageProvider policy round trip, its status log, and how it splits powered-on
 * time into business and overtime minutes. Policy builds a business-hours definition of the given
 * type with the arguments 1 and 7 and wraps it in the configuration object the provider takes. The
 * tests expect setting a policy to add a status entry, which GetComplianceInfo returns for a time
 * window. UpdatePowerStatusLog adds entries at chosen times, from which the summary derives
 * per-day minutes.
 */
using System;
using System.Linq;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Setting;
using MelsaVex.Provider.ConfigProvider;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Providers
{
    public class PowerUsageProviderTests
    {
        private static PowerUsageConfigDataObject Policy(HVBizHourType type, bool enabled)
        {
            var def = new HVBizHourDef(type, 1, 7);
            def.isEnabled = enabled;
            return new PowerUsageConfigDataObject { bhDef = def };
        }

        [Fact]
        public void APolicySetIsReadBackAndItsToggleIsWrittenToTheStatusLog()
        {
            // Clears the stored definitions so the read-back reflects only the policy set below.
            new BusinessHoursSettings().HVBizHourDefStream = string.Empty;
            var provider = new PowerUsageProvider();
            // One second earlier so an entry stamped within the current second still satisfies the
            // >= check.
            DateTime before = DateTime.Now.AddSeconds(-1);

            Assert.Equal(0, provider.SetConfiguration(null, Policy(HVBizHourType.ExtendedNormalBusinessHour, true)));

            var read = (PowerUsageConfigDataObject)provider.GetConfiguration(null);
            Assert.True(read.bhDef.isEnabled);
            // The read-back has seven day entries, and the first one's Start equals 7.
            Assert.Equal(7, read.bhDef.bizDays.Length);
            Assert.Equal(7, read.bhDef.bizDays[0].Start);
            var compliance = (PowerComplianceObject)provider.GetComplianceInfo(null, before, DateTime.Now);
            Assert.Contains(compliance.m_powerOnStatus, s => s.StatusId == (int)HVPowerStatusType.POWERMONITOR_ON && s.date >= before);
        }

        [Fact]
        public void ComplianceSplitsTheOnTimeOfADayIntoBusinessAndOverTime()
        {
            string dir = System.IO.Path.GetDirectoryName(typeof(PowerUsageProvider).Assembly.Location);
            // Removes the on-times log so entries from earlier runs do not add minutes to the
            // chosen day.
            System.IO.File.Delete(System.IO.Path.Combine(dir, "HVPowerOnTimesLog.xml"));
            var provider = new PowerUsageProvider();
            provider.SetConfiguration(null, Policy(HVBizHourType.NormalBusinessHour, true));
            DateTime day = DateTime.Today.AddDays(-1);
            // Steps back from yesterday until the day is a weekday.
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
            {
                day = day.AddDays(-1);
            }

            // Service starts at 08:00 and 10:00 of that day; the summary is expected to count 120
            // business and 60 non-business minutes, and the day is not satisfied.
            provider.UpdatePowerStatusLog(day.AddHours(8), HVPowerStatusType.SERVICE_STARTED);
            provider.UpdatePowerStatusLog(day.AddHours(10), HVPowerStatusType.SERVICE_STARTED);

            var compliance = (PowerComplianceObject)provider.GetComplianceInfo(null, day, DateTime.Now);
            PowerCompliancePerDay workday = compliance.powerComplianceSummary.Single(d => d.date == day);
            Assert.Equal(new[] { 120, 60 }, new[] { workday.BizPowerOnMinutes, workday.NonBizPowerOnMinutes });
            Assert.False(workday.IsSatisfied);
            // Today's entry counts as satisfied, while the earlier weekday does not.
            Assert.True(compliance.powerComplianceSummary.Single(d => d.date == DateTime.Today).IsSatisfied);
            Assert.Equal(2f, compliance.fOnTime);
            Assert.Equal(1f, compliance.fOverTime);
        }

        [Theory]
        [InlineData(true, HVBizHourType.ExtendedNormalBusinessHour, HVPowerStatusType.POWERCONFIG_CHANGED)]
        [InlineData(false, HVBizHourType.NormalBusinessHour, HVPowerStatusType.POWERMONITOR_OFF)]
        [InlineData(false, HVBizHourType.ExtendedNormalBusinessHour, HVPowerStatusType.CONFIGONON_OFF)]
        public void AChangedPolicyLogsWhatChanged(bool enabled, HVBizHourType type, HVPowerStatusType expected)
        {
            var provider = new PowerUsageProvider();
            // Every row starts from an enabled NormalBusinessHour policy, so each row's entry
            // records the change from that state.
            provider.SetConfiguration(null, Policy(HVBizHourType.NormalBusinessHour, true));
            DateTime before = DateTime.Now.AddSeconds(-1);

            // Expected entries: still enabled with another type gives POWERCONFIG_CHANGED;
            // disabled with the same type gives POWERMONITOR_OFF; disabled with another type gives
            // CONFIGONON_OFF.
            Assert.Equal(0, provider.SetConfiguration(null, Policy(type, enabled)));

            var compliance = (PowerComplianceObject)provider.GetComplianceInfo(null, before, DateTime.Now);
            // Last picks the newest entry in the window, which the test expects to be the one for
            // this change.
            Assert.Equal(expected, (HVPowerStatusType)compliance.m_powerOnStatus.Last().StatusId);
        }
    }
}
