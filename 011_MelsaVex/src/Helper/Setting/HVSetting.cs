using System;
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
	/// <summary>
	/// The user privilege setting. UserMode, SB_Owner, the check boxes and the activation flag are
	/// stored in the registry, so every object reads what another one wrote.
	/// </summary>
	public class HVPrivilegeSetting : SettingBase
	{
		public HVPUserMode UserMode
		{
			// Default is advanced mode.
			get { return (HVPUserMode)Convert.ToInt32(GetValue(UserPrivilegeSubkey.UserMode) ?? (int)HVPUserMode.AdvanceMode); }
			set { SetValue(UserPrivilegeSubkey.UserMode, (int)value); }
		}
		public string SpecifiedPrivilege;
		// With no owner set, standard mode without IsMyNetworkChecked leaves the service idle
		// unless a signed-in name matches null.
		public string SB_Owner
		{
			get { return GetString("SB_Owner", null); }
			set { SetValue("SB_Owner", value); }
		}

		/// <summary>
		/// In standard mode, true makes the service run advanced whether or not the owner is signed
		/// in.
		/// </summary>
		public bool IsMyNetworkChecked
		{
			get { return GetBool(UserPrivilegeSubkey.IsMyNetworkChecked, false); }
			set { SetValue(UserPrivilegeSubkey.IsMyNetworkChecked, value); }
		}

		/// <summary>
		/// In standard mode, true gives other users the My Computer page.
		/// </summary>
		public bool IsMyComputerChecked
		{
			get { return GetBool(UserPrivilegeSubkey.IsMyComputerChecked, false); }
			set { SetValue(UserPrivilegeSubkey.IsMyComputerChecked, value); }
		}

		/// <summary>
		/// False until the privileges are applied the first time.
		/// </summary>
		public bool IsPrivilegeActived
		{
			get { return GetBool("IsPrivilegeActived", false); }
			set { SetValue("IsPrivilegeActived", value); }
		}

		/// <summary>
		/// Written by the installer; "NoDashboard" is the install without the My Network page.
		/// </summary>
		public string InstallMode
		{
			get { return GetString("InstallMode", string.Empty); }
		}
		
		public HVPrivilege CustPrivilege;   // : stores the customized privilege setting

		public HVPrivilegeSetting() : base("UserPrivilege")
		{
		}
	}

}
