/*
 * Groups four current-settings checks, each a nested class with a valid flag and a conflict test;
 * the constructor creates all four, and each test returns false while valid is unset, so a
 * conflict is reported only after a caller fills a check and marks it valid.
 */
using System;

namespace AMTProvisionTool
{
	public class AmtCurrentSettingsParam
	{
		//ping response
		public class PingResponse
		{
			public Boolean valid;
			public Boolean pingResponse;
			public Boolean Conflict()
			{
				if (!valid)
				{
					return false;
				}
				return !pingResponse;
			}
		}
		//power setting
		public class PowerSetting
		{
			public String powerSettingId = String.Empty;
			public Boolean valid;
			public Boolean Conflict(String itdPowerPolicy)
			{
				if (!valid)
				{
					return false;
				}
				if (String.IsNullOrEmpty(powerSettingId))
				{
					return false;
				}
				// Only the stored id is lower-cased, so itdPowerPolicy must already be lower case
				// to match; e.g. stored "Always" against "always" matches, but against "Always" it
				// conflicts.
				return !powerSettingId.ToLower().Equals(itdPowerPolicy);
			}
		}
		//watchdog
		public class Watchdogs
		{
			public Boolean valid;
			public int emptySlots;
			public Boolean Conflict()
			{
				if (!valid)
				{
					return false;
				}

				// A conflict means fewer than four free slots; e.g. 3 empty slots gives true, and
				// 4 gives false.
				return (emptySlots < 4);
			}
		}
		public class EnvironmentSettigns
		{
			public Boolean valid;
			public Boolean enabled = false;
			public String[] dnsList = null;
			public Boolean conflict(String[] itdDnsList)
			{
				if (!valid)
				{
					return false;
				}
				if (!enabled)
				{
					return false;
				}
				// Lists of three or fewer entries never conflict.
				if (dnsList == null || dnsList.Length <= 3)
				{
					return false;
				}
				System.Collections.ArrayList curList = new System.Collections.ArrayList();
				curList.Add(dnsList[0]);
				foreach (String i in dnsList)
				{
					Boolean bAlready = false;
					foreach (String t in curList)
					{
						if (i.ToLower().Equals(t.ToLower()))
						{
							bAlready = true;
							break;
						}
					}
					if (!bAlready)
					{
						curList.Add(i);
					}
				}

				// itdDnsList must not be null here, or this loop throws.
				foreach (String i in itdDnsList)
				{
					Boolean bAlready = false;
					foreach (String t in curList)
					{
						if (i.ToLower().Equals(t.ToLower()))
						{
							bAlready = true;
							break;
						}
					}
					if (!bAlready)
					{
						curList.Add(i);
					}
				}

				// Stored and incoming names are merged without regard to case, and more than five
				// distinct names is a conflict; e.g. stored {a,b,c,d} plus incoming {e,f} gives
				// six, so true.
				return (curList.Count> 5);
			}
		}
		
		public PingResponse pingResponse;
		public PowerSetting powerSetting;
		public Watchdogs watchdogs;
		public EnvironmentSettigns environment;
	
		public AmtCurrentSettingsParam()
		{
			pingResponse = new PingResponse();
			powerSetting = new PowerSetting();
			watchdogs = new Watchdogs();
			environment = new EnvironmentSettigns();
		}
	}
}
