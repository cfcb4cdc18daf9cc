using System;

namespace MelsaVex.Helper.DataObject
{
    /// <summary>
    /// Business hours of one weekday: hours Start:StartMin up to End:EndMin on a business day.
    /// </summary>
    public class HVBizDef
    {
        public DayOfWeek day;
        public bool IsBizDay;
        public int Start;
        public int StartMin;
        public int End;
        public int EndMin;

        public HVBizDef()
        {
        }

        public HVBizDef(DayOfWeek dow)
        {
            day = dow;
        }

        internal bool SameHours(HVBizDef other)
        {
            return other != null && day == other.day && IsBizDay == other.IsBizDay
                && Start == other.Start && StartMin == other.StartMin
                && End == other.End && EndMin == other.EndMin;
        }
    }

    /// <summary>
    /// Business-hour definition of the power monitor: one HVBizDef per weekday, in the order the
    /// days were given (the program uses Monday first), and whether monitoring is on.
    /// </summary>
    public class HVBizHourDef : BaseDataObject
    {
        public bool isEnabled;
        public HVBizHourType hourType;
        public HVBizDef[] bizDays = new HVBizDef[0];

        public HVBizHourDef()
        {
        }

        /// <summary>
        /// Days are numbered 1 (Monday) to 7 (Sunday); bizDays gets firstDay to lastDay in that
        /// order, with the hours of the given type.
        /// </summary>
        public HVBizHourDef(HVBizHourType type, int firstDay, int lastDay)
        {
            bizDays = new HVBizDef[lastDay - firstDay + 1];
            for (int i = 0; i < bizDays.Length; i++)
            {
                bizDays[i] = new HVBizDef((DayOfWeek)((firstDay + i) % 7));
            }
            SetBizHourType(type);
        }

        /// <summary>
        /// Applies a predefined set: normal is 9:00-17:00, extended 7:00-19:00, Monday to Friday;
        /// the weekend sets add Saturday and Sunday. The custom type keeps the days as they are.
        /// </summary>
        public void SetBizHourType(HVBizHourType type)
        {
            hourType = type;
            if (type == HVBizHourType.CustomHourType)
            {
                return;
            }
            bool extended = (type == HVBizHourType.ExtendedNormalBusinessHour || type == HVBizHourType.NormalWeekendExtendedBusinessHour);
            bool weekend = (type == HVBizHourType.NormalWeekendBusinessHour || type == HVBizHourType.NormalWeekendExtendedBusinessHour);
            foreach (HVBizDef d in bizDays)
            {
                d.IsBizDay = weekend || (d.day != DayOfWeek.Saturday && d.day != DayOfWeek.Sunday);
                d.Start = extended ? 7 : 9;
                d.StartMin = 0;
                d.End = extended ? 19 : 17;
                d.EndMin = 0;
            }
        }

        /// <summary>
        /// The business window of a day in minutes after midnight; false when the day is not a
        /// business day or is not listed.
        /// </summary>
        internal bool GetBizWindow(DayOfWeek dow, out int startMinute, out int endMinute)
        {
            startMinute = 0;
            endMinute = 0;
            foreach (HVBizDef d in bizDays)
            {
                if (d != null && d.day == dow)
                {
                    startMinute = d.Start * 60 + d.StartMin;
                    endMinute = d.End * 60 + d.EndMin;
                    return d.IsBizDay;
                }
            }
            return false;
        }

        /// <summary>
        /// Same business hours, whether monitoring is enabled or not.
        /// </summary>
        internal bool SameHours(HVBizHourDef other)
        {
            if (other == null || hourType != other.hourType)
            {
                return false;
            }
            HVBizDef[] mine = bizDays ?? new HVBizDef[0];
            HVBizDef[] theirs = other.bizDays ?? new HVBizDef[0];
            if (mine.Length != theirs.Length)
            {
                return false;
            }
            for (int i = 0; i < mine.Length; i++)
            {
                if (mine[i] == null ? theirs[i] != null : !mine[i].SameHours(theirs[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
