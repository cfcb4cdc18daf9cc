using System;

namespace AMTProvisionTool
{
	public class AmtVersion
	{
		public int major;
		public int minor;
		public int hotfix;
		public int build;
		public AmtVersion()
		{
			major = 0;
			minor = 0;
			hotfix = 0;
			build = 0;
		}
		public AmtVersion(int ma, int mi, int ho, int bu)
		{
			major = ma;
			minor = mi;
			hotfix = ho;
			build = bu;
		}
	}
	/// <summary>
	/// Both values are fixed at construction, since neither property has a setter.
	/// </summary>
	public class WatchdogAgentParam
	{
		private String agentId;
		private String description;
		public WatchdogAgentParam(String a, String d)
		{
			agentId = a;
			description = d;
		}
		public String AgentId
		{
			get
			{
				return agentId;
			}
		}
		public String Description
		{
			get
			{
				return description;
			}
		}
	}
}
