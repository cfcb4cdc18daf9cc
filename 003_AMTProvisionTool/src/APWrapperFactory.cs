/*
 * Chooses the provisioning wrapper object the tool works through. The choice depends on the shared
 * AmtProvisionWrapper.AmtInfo state (enabled flag, version and provisioning state), the recorded
 * ProvisionedType, the current AmtProvUtility.ProvisionPhase and, for major version 6, a platform
 * query. Generate tries its branches in order: an explicit dumb request, then feature not enabled,
 * unsupported version, not yet provisioned and ISV provisioned. For a none or IsvProvisioned
 * record it hands off to GenerateAmt3rdProvisionWrapper. When the feature is not enabled, Generate
 * also writes the detected version back into AmtInfo. Combinations that match no branch leave the
 * result null, so callers must check for it.
 */
using System;
using PlatformDetectionWrapper;
using MelsaVex.Helper.Utility;
using ManageabilityStack;
using MelsaVex.Helper.Logger;


namespace AMTProvisionTool
{
    public class APWrapperFactory
    {
        /// <summary>
        /// dumb asks Generate for a placeholder wrapper without inspecting anything; normal runs
        /// the full selection.
        /// </summary>
        public enum APWrapperType
        {
            dumb,
            normal
        }

        /// <summary>
        /// Picks a wrapper by AMTVersion.major. Version 6 on a QM57 platform and version 4 each get
        /// their own wrapper. Every other case, including version 6 on any other platform, gets
        /// Amt3rdProvisionedWrapper, so this method never returns null.
        /// </summary>
        private static AmtProvisionWrapper GenerateAmt3rdProvisionWrapper()
        {
            AmtProvisionWrapper wrapper = null;
            PlatformDetection pf = new PlatformDetection();
            if (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 6)
            {
                string ret = string.Empty;
                PlatformType pfType = pf.QueryPlatfrom(ref ret);
                if (pfType == PlatformType.QM57)
                {
                    wrapper = new AmtCalpella3rdProvisionWrapper();
                }
                else
                {
                    wrapper = new Amt3rdProvisionedWrapper();
                }
            }
            else if (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 4)
            {
                wrapper = new AmtMonteniva3rdProvisionWrapper();
            }
            else
            {
                wrapper = new Amt3rdProvisionedWrapper();
            }
            return wrapper;
        }

        public static AmtProvisionWrapper Generate(APWrapperType type)
        {
            AmtProvisionWrapper wrapper = null;
            if (type == APWrapperType.dumb)
            {
                wrapper = new DumbAmtProvisionWrapper(AmtType.dumb);
                return wrapper;
            }

            PlatformDetection pf = new PlatformDetection();

            // When AmtInfo reports the feature disabled, the version string from PlatformDetection
            // decides instead of AmtInfo.AMTVersion. The comparisons are exact, so "6.1" or an
            // empty string falls to the final else and yields a dumb wrapper marked not supported.
            if (!AmtProvisionWrapper.AmtInfo.bEnabled)
            {
                string strVer = string.Empty;
                pf.GetAmtVersion(ref strVer);
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "APWrapper.Factory", "PlatformDetection return version : {0}", strVer);
                if (strVer.Equals("3.0"))
                {
                    // Version 3.0 with the feature disabled yields a dumb wrapper whose cause is
                    // amtFeatureNotEnabled, and AMTVersion is left unchanged.
                    wrapper = new DumbAmtProvisionWrapper(AmtType.dumb);
                    DumbAmtProvisionWrapper dw = wrapper as DumbAmtProvisionWrapper;
                    dw.DumbAmtCauses = DumbAmtProvisionWrapper.enumDumbAmtCauses.amtFeatureNotEnabled;
                }
                else if (strVer.Equals("4.0"))
                {
                    // Writes the detected version into the shared AmtInfo, so later code that
                    // reads AMTVersion.major, such as GenerateAmt3rdProvisionWrapper, sees it.
                    AmtProvisionWrapper.AmtInfo.AMTVersion = new AmtVersion(4, 0, 0, 0);
                    wrapper = new Amt4ProvisionWrapper(AmtType.amt4);
                }
                else if (strVer.Equals("5.0"))
                {
                    AmtProvisionWrapper.AmtInfo.AMTVersion = new AmtVersion(5, 0, 0, 0);
                    wrapper = new Amt5ProvisionWrapper(AmtType.amt5);
                }
                else if (strVer.Equals("6.0"))
                {
                    AmtProvisionWrapper.AmtInfo.AMTVersion = new AmtVersion(6, 0, 0, 0);
                    string ret = string.Empty;
                    PlatformType pfType = pf.QueryPlatfrom(ref ret);
                    // Only Q57 and QM57 platforms get a wrapper here; any other platform leaves
                    // wrapper null.
                    if (pfType == PlatformType.Q57)
                    {
                        wrapper = new AmtPiketonProvisionWrapper(AmtType.amtPiketon);
                    }
                    else if (pfType == PlatformType.QM57)
                    {
                        wrapper = new AmtCalpellaProvisionWrapper(AmtType.amtCalpella);
                    }
                }
                else
                {
                    wrapper = new DumbAmtProvisionWrapper(AmtType.dumb);
                    DumbAmtProvisionWrapper dw = wrapper as DumbAmtProvisionWrapper;
                    dw.DumbAmtCauses = DumbAmtProvisionWrapper.enumDumbAmtCauses.amtFeatureNotSupported;
                }
            }
            else if (!AmtProvUtility.IsSupportedAmtVersion(AmtProvisionWrapper.AmtInfo.AMTVersion.major, AmtProvisionWrapper.AmtInfo.AMTVersion.minor))
            {
                // Reached only when the feature is enabled. A version that IsSupportedAmtVersion
                // rejects gives a dumb wrapper marked amtVersionNotSupported.
                wrapper = new DumbAmtProvisionWrapper(AmtType.dumb);
                DumbAmtProvisionWrapper dw = wrapper as DumbAmtProvisionWrapper;
                dw.DumbAmtCauses = DumbAmtProvisionWrapper.enumDumbAmtCauses.amtVersionNotSupported;
            }
            else if (AmtProvisionWrapper.AmtInfo.provState == HeciMeInfo.ProvisioningStateEnum.NotProvisioned ||
                    AmtProvisionWrapper.AmtInfo.provState == HeciMeInfo.ProvisioningStateEnum.PreProvisioned)
            {
                // Here the wrapper follows the major version alone. Majors other than 3 to 6, or
                // version 6 on a platform other than Q57 or QM57, leave wrapper null.
                if (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 3)
                {
                    wrapper = new Amt3ProvisionWrapper(AmtType.amt3);
                }
                else if (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 5)
                {
                    wrapper = new Amt5ProvisionWrapper(AmtType.amt5);
                }
                else if (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 4)
                {
                    wrapper = new Amt4ProvisionWrapper(AmtType.amt4);
                }
                else if (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 6)
                {
                    string ret = string.Empty;
                    PlatformType pfType = pf.QueryPlatfrom(ref ret);
                    if (pfType == PlatformType.Q57)
                    {
                        wrapper = new AmtPiketonProvisionWrapper(AmtType.amtPiketon);
                    }
                    else if (pfType == PlatformType.QM57)
                    {
                        wrapper = new AmtCalpellaProvisionWrapper(AmtType.amtCalpella);
                    }
                }
            }
            else if (AmtProvisionWrapper.AmtInfo.provState == HeciMeInfo.ProvisioningStateEnum.IsvProvisioned)
            {
                // For an IsvProvisioned state, the recorded ProvisionedType picks the branch. none
                // and IsvProvisioned go straight to GenerateAmt3rdProvisionWrapper.
                if (AmtProvisionWrapper.ProvisionedType == enumProvisionedType.none ||
                    AmtProvisionWrapper.ProvisionedType == enumProvisionedType.IsvProvisioned)
                {
                    wrapper = GenerateAmt3rdProvisionWrapper();
                }
                else if (AmtProvisionWrapper.ProvisionedType == enumProvisionedType.amt3xProvision)
                {
                    // The version-3 wrapper is used only when the phase is apPhaseProvisionOk, or
                    // apPhaseAddUsers with PushConfigOk set. Every other phase falls back to
                    // Amt3rdProvisionedWrapper.
                    if (AmtProvUtility.ProvisionPhase == MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.apPhaseProvisionOk
                        || (AmtProvUtility.ProvisionPhase == MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.apPhaseAddUsers && AmtProvisionWrapper.PushConfigOk))
                    {
                        wrapper = new Amt3ProvisionWrapper(AmtType.amt3);
                    }
                    else
                    {
                        wrapper = new Amt3rdProvisionedWrapper();
                    }
                }
                else if (AmtProvisionWrapper.ProvisionedType == enumProvisionedType.amt5xProvision)
                {
                    // The >= test relies on the declaration order of enumAPPhase.
                    // apPhaseConfigServerOk and every phase declared after it select the version-5
                    // wrapper; earlier phases select Amt3rdProvisionedWrapper.
                    if (AmtProvUtility.ProvisionPhase >= MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.apPhaseConfigServerOk)
                    {
                        wrapper = new Amt5ProvisionWrapper(AmtType.amt5);
                    }
                    else
                    {
                        wrapper = new Amt3rdProvisionedWrapper();
                    }
                }
                else if (AmtProvisionWrapper.ProvisionedType == enumProvisionedType.amt4xProvision)
                {
                    if (AmtProvUtility.ProvisionPhase >= MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.apPhaseConfigServerOk)
                    {
                        wrapper = new Amt4ProvisionWrapper(AmtType.amt4);
                    }
                    else
                    {
                        // Before apPhaseConfigServerOk, a version-4 record gets the same wrapper
                        // that GenerateAmt3rdProvisionWrapper picks for major 4.
                        wrapper = new AmtMonteniva3rdProvisionWrapper();
                    }
                }
                else if (AmtProvisionWrapper.ProvisionedType == enumProvisionedType.amtCalpellaProvision)
                {
                    if (AmtProvUtility.ProvisionPhase >= MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.apPhaseConfigServerOk)
                    {
                        string ret = string.Empty;
                        PlatformType pfType = pf.QueryPlatfrom(ref ret);
                        wrapper = new AmtCalpellaProvisionWrapper(AmtType.amtCalpella);
                    }
                    else
                    {
                        // Before apPhaseConfigServerOk, this record gets the same wrapper that
                        // GenerateAmt3rdProvisionWrapper picks for version 6 on a QM57 platform.
                        wrapper = new AmtCalpella3rdProvisionWrapper();
                    }
                }
                else if (AmtProvisionWrapper.ProvisionedType == enumProvisionedType.amtPiketonProvision)
                {
                    if (AmtProvUtility.ProvisionPhase >= MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.apPhaseConfigServerOk)
                    {
                        string ret = string.Empty;
                        PlatformType pfType = pf.QueryPlatfrom(ref ret);
                        wrapper = new AmtPiketonProvisionWrapper(AmtType.amtPiketon);
                    }
                    else
                    {
                        wrapper = new Amt3rdProvisionedWrapper();
                    }
                }
            }

            // A chosen wrapper of type amtCalpella triggers Refresh on CommonDef's shared wireless
            // NIC settings, which are created on first access; a null wrapper skips this.
            if (wrapper != null && wrapper.AMTType == AmtType.amtCalpella)
            {
                CommonDef.AmtWirelessNicSettings.Refresh();
            }
            return wrapper;
        }
    }

}
