/*
 * Provisioning wrapper for machines that cannot be provisioned: the caller sets DumbAmtCauses, and
 * IsValid and GetEndInfo turn that cause into a resource message. IsValid always fails and stores
 * the message in LastErrorMessage. The other overrides switch off USB checks, reflector use and
 * the startup status check, and InitPages unhides APPage1 and APPage3.
 */
using System;
using System.Management;
using ManageabilityStack;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
	class DumbAmtProvisionWrapper : AmtProvisionWrapper
	{
		public enum enumDumbAmtCauses{
			amtFeatureNotSupported,
			amtFeatureNotEnabled,
			amtVersionNotSupported,
			detectAmtCanceled,
			driverNotInstalled,
            amtInternaleErr,
            b43WithoutAmt,
			amtWiredNicDisconnected,
			staticIpMode
		}

		private enumDumbAmtCauses m_causes;
		public enumDumbAmtCauses DumbAmtCauses
		{
			get
			{
				return m_causes;
			}
			set
			{
				m_causes = value;
			}

		}
		public DumbAmtProvisionWrapper(AmtType type) : base(type) { }
		/// <summary>
		/// A cause with no case falls through and gives an empty string.
		/// </summary>
		private String GetDumbAmtCausesString(enumDumbAmtCauses cause)
		{
			String se = String.Empty;
			switch(cause)
			{
				case enumDumbAmtCauses.amtFeatureNotSupported:
					se = Resources.strAmtFeatureNotSupport;
					break;
				case enumDumbAmtCauses.amtFeatureNotEnabled:
					se = String.Format(Resources.strAmtNotEnabledErr, CommonDef.IntelITDWebLink);
					break;
				case enumDumbAmtCauses.amtVersionNotSupported:
					// The version is read from the static AmtInfo, so it must be filled in before
					// this cause is reported.
					int ma = AmtProvisionWrapper.AmtInfo.AMTVersion.major;
					int mi = AmtProvisionWrapper.AmtInfo.AMTVersion.minor;
					// Versions 1.x and 2.0 get one message and 4.x and 2.5 get another; any other
					// version gets a formatted message with the found major and minor and the
					// fixed "1" and "7" arguments, e.g. 3.0 takes that last branch.
					if(ma == 1 || (ma == 2 && mi ==0))
					{
						se = Resources.strDumbAmtCause1;
					}
					else if(ma == 4 || (ma==2 && mi ==5))
					{
						se = Resources.strDumbAmtCause2;
					}
					else
					{
						se = String.Format(Resources.strAmtVersionNotSupportedErr, CommonDef.IntelAmtName, ma, mi, "1", "7");
					}
					break;
				case enumDumbAmtCauses.detectAmtCanceled:
					se = Resources.strDumbAmtbyCanceledEndInfo;
					break;
				case enumDumbAmtCauses.driverNotInstalled:
					se = String.Format(Resources.strAmtDriverErrEndinfo, CommonDef.IntelAmtName, Resources.strAmtDriverName, Resources.strHeciDriverName);
					break;
				case enumDumbAmtCauses.amtInternaleErr:
					se = String.Format(Resources.strGeneralErrInfo, Resources.strAmtProvisionProductName);
					break;
				case enumDumbAmtCauses.b43WithoutAmt:
					se = Resources.strB43WithoutAmtErr;
					break;
				case enumDumbAmtCauses.amtWiredNicDisconnected:
					se = Resources.strAmtWiredNicDisconnected;
					break;
				case enumDumbAmtCauses.staticIpMode:
					se = Resources.strErrStaticIp;
					break;
			}
			return se;
		}
		
		public override bool NeedCheckUsbIsEnabled()
		{
			return false;
		}
		public override bool IsValid()
		{
			// LastErrorMessage is set before returning false so callers can read why validation
			// failed.
			LastErrorMessage = GetDumbAmtCausesString(m_causes);
			return false;
		}
		public override String GetEndInfo(Object args)
		{
			return GetDumbAmtCausesString(m_causes);
		}

		public override bool NeedReflector()
		{
			return false;
		}

		public override bool ClearUsbCollateral()
		{
			return true;
		}

		public override bool CheckAmtStatusOnStartup()
		{
			return false;
		}
		public override bool InitPages()
		{
			AMTProvisionWizard wnd = AMTProvisionWizard.GetMainWindow();
			wnd.APPage1.Hidden = false;
			wnd.APPage3.Hidden = false;
			return true;
		}
		public override void SetEndState(enumPhaseEndType end)
		{
		}
	}
}
