using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;
using MelsaVex.Helper.Logger;

namespace MelsaVex.Helper.Setting
{
	// ---------------------------- System configuration ---------------------------
	public enum HVPUserMode		{
		/// <summary>
		/// UpdateServiceWorkingMode reads these values. AdvanceMode always yields an advanced
		/// service while anyone is signed in.
		/// </summary>
		AdvanceMode = 0,
		StandardMode = 1 }
	public class HVPrivilege
	{
		public bool CanModify;
		public bool CanCancel;
		public bool CanContinueIfUnsuccess;

		public bool CanCheckDNSServer;
		public bool CanCheckDHCPServer;
		public bool CanCheckRouter;
		public bool CanCheckTrafficFlow;
		public bool CanCheckSoftware;
		public bool CanCheckVirus;

		public int Delay_RepairEngine;
		public int Delay_RepairUI;
		public int Delay_SensorInterval;



		public HVPrivilege()
		{}
	}
	public class HVPrivilegeSetting
	{
		public HVPUserMode UserMode;
		public string SpecifiedPrivilege;
		public string SB_Owner;

		/// <summary>
		/// In standard mode, true makes the service run advanced whether or not the owner is signed
		/// in.
		/// </summary>
		public bool IsMyNetworkChecked = false;
		
		public HVPrivilege CustPrivilege;   // : stores the customized privilege setting

		public HVPrivilegeSetting()
		{
			// Default is advanced mode.
			UserMode = HVPUserMode.AdvanceMode;
 			// With no owner set, standard mode without IsMyNetworkChecked leaves the service idle
 			// unless a signed-in name matches null.
 			SB_Owner = null;

		}
	}

}
