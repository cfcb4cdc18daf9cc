/*
 * Holds detected management-engine details as public fields, with defaults set in the constructor;
 * the version lives in m_amtVersion and is also exposed through AMTVersion.
 */
using System;
using ManageabilityStack;
using MelsaVex.Helper.Utility;

namespace AMTProvisionTool
{
	public class APAmtInfo
	{
		//Details
		public Boolean bSupported;
		public Boolean bEnabled;
		public MeCoreVersions coreVersion;
		public MeProvisioningMode provMode;
		public HeciMeInfo.ProvisioningStateEnum provState;
		public String pid;
		public AMTSKU amtsku;

		public APAmtInfo()
		{
			bSupported = true;
			bEnabled = false;
			coreVersion = null;
			provMode = null;
			provState = (HeciMeInfo.ProvisioningStateEnum)0;
			pid = String.Empty;
			amtsku = (AMTSKU)0;
			// A fresh AmtVersion is all zeros, so AMTVersion never returns null unless a caller
			// assigns null to it.
			m_amtVersion = new AmtVersion();
        }

        public AmtVersion m_amtVersion;
        
        public AmtVersion AMTVersion
        {
            get { return m_amtVersion; }
            set { m_amtVersion = value; }
        }
    }
}
