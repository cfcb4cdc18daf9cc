using System;
using System.Collections.Generic;
using MelsaVex.Helper.Constant;

namespace MelsaVex.Helper.DataObject
{
    /// <summary>
    /// One power monitor status change.
    /// </summary>
    public class HVPowerStatusRecord
    {
        public DateTime date;
        public HVPowerStatusType status;
    }

    /// <summary>
    /// Power status log file (HVPowerStatusLog.xml): the status changes in the order they happened.
    /// </summary>
    public class HVPowerStatusLog
    {
        public List<HVPowerStatusRecord> records = new List<HVPowerStatusRecord>();
    }

    public class HVPowerStatusLogDataObject
    {
        public HVPowerStatusLog m_PmsLog;

        /// <summary>
        /// Starts a new log holding only this status.
        /// </summary>
        public void InitPowerStatusLog(DateTime date, HVPowerStatusType status)
        {
            m_PmsLog = new HVPowerStatusLog();
            UpdateRecord(date, status);
        }

        public void UpdateRecord(DateTime date, HVPowerStatusType status)
        {
            if (m_PmsLog == null)
            {
                m_PmsLog = new HVPowerStatusLog();
            }
            HVPowerStatusRecord record = new HVPowerStatusRecord();
            record.date = date;
            record.status = status;
            m_PmsLog.records.Add(record);
        }
    }

    /// <summary>
    /// Power-on minutes of one day (date is that day's midnight), split into minutes inside and
    /// outside the business hours. The day is satisfied while nothing was on outside them.
    /// </summary>
    public class HVPowerOnTimesRecord
    {
        public DateTime date;
        public int bizOnMinutes;
        public int noneBizOnMinutes;
        public bool isSatisfied = true;
    }

    /// <summary>
    /// Power-on times log file (HVPowerOnTimesLog.xml): one record per day in ascending date order,
    /// and the moment up to which on-time has been counted.
    /// </summary>
    public class HVPowerOnTimesLog
    {
        public DateTime lastUpdate;
        public HVPowerOnTimesRecord[] records = new HVPowerOnTimesRecord[0];
    }

    public class HVPowerOnTimesLogDataObject
    {
        public HVPowerOnTimesLog m_PmtLog;

        /// <summary>
        /// Starts an empty log that counts on-time from this moment.
        /// </summary>
        public void InitPowerOnTimesLog(DateTime date)
        {
            m_PmtLog = new HVPowerOnTimesLog();
            m_PmtLog.lastUpdate = date;
        }

        /// <summary>
        /// Counts the time from the last update to date as on-time, split per day into business
        /// and non-business minutes by the configuration's business hours, and moves the last
        /// update to date. A clock set back only moves the last update.
        /// </summary>
        public void UpdateRecord(DateTime date, PowerUsageConfigDataObject config)
        {
            if (m_PmtLog == null)
            {
                InitPowerOnTimesLog(date);
                return;
            }
            List<HVPowerOnTimesRecord> list = new List<HVPowerOnTimesRecord>(m_PmtLog.records ?? new HVPowerOnTimesRecord[0]);
            DateTime from = m_PmtLog.lastUpdate;
            while (from < date)
            {
                DateTime dayStart = from.Date;
                DateTime to = dayStart.AddDays(1) < date ? dayStart.AddDays(1) : date;
                int total = (int)Math.Round((to - from).TotalMinutes);
                int biz = 0;
                int startMinute, endMinute;
                if (config != null && config.bhDef != null && config.bhDef.GetBizWindow(dayStart.DayOfWeek, out startMinute, out endMinute))
                {
                    DateTime bizStart = dayStart.AddMinutes(startMinute);
                    DateTime bizEnd = dayStart.AddMinutes(endMinute);
                    DateTime overlapStart = from > bizStart ? from : bizStart;
                    DateTime overlapEnd = to < bizEnd ? to : bizEnd;
                    if (overlapEnd > overlapStart)
                    {
                        biz = Math.Min(total, (int)Math.Round((overlapEnd - overlapStart).TotalMinutes));
                    }
                }
                if (total > 0)
                {
                    HVPowerOnTimesRecord record = GetDayRecord(list, dayStart);
                    record.bizOnMinutes += biz;
                    record.noneBizOnMinutes += total - biz;
                    record.isSatisfied = (record.noneBizOnMinutes == 0);
                }
                from = to;
            }
            m_PmtLog.records = list.ToArray();
            m_PmtLog.lastUpdate = date;
        }

        private static HVPowerOnTimesRecord GetDayRecord(List<HVPowerOnTimesRecord> list, DateTime day)
        {
            int i = 0;
            for (; i < list.Count && list[i].date <= day; i++)
            {
                if (list[i].date == day)
                {
                    return list[i];
                }
            }
            HVPowerOnTimesRecord record = new HVPowerOnTimesRecord();
            record.date = DateTime.SpecifyKind(day, DateTimeKind.Unspecified);
            list.Insert(i, record);
            return record;
        }
    }
}
