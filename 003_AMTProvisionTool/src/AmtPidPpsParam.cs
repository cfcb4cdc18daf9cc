/*
 * Mutable holder for a pid and pps string pair, taken by the constructor and changeable afterwards
 * through both properties.
 */
using System;

namespace AMTProvisionTool
{
	public class AmtPidPpsParam
	{
		private String pid;
		private String pps;
		public AmtPidPpsParam(String pd, String ps)
		{
			pid = pd;
			pps = ps;
		}
		public String Pid
		{
			get
			{
				return pid;
			}
			set
			{
				pid = value;
			}
		}
		public String Pps
		{
			get
			{
				return pps;
			}
			set
			{
				pps = value;
			}
		}

	}
}
