/*
 * Sets the wireless interface link policy on the connected firmware system to the value given to
 * the constructor. PreExecute checks that the system from the wrapper is connected. Execute reads
 * the current interface descriptor and writes a new one only when the policy differs, keeping the
 * existing interface mode. Both the read and the write are tried at most twice, 3 seconds apart,
 * and stop early if CheckNetworkings reports false. PostExecute clears the connection reference.
 */
using System;

using ManageabilityStack;

using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Utility;

namespace AMTProvisionTool
{
    public class SetWirelessManagementTask : AmtTask
    {
        /// <summary>
        /// Values fit in a byte for the cast in Execute. Because `&lt;&lt;` binds tighter than `|`,
        /// enabledInS0Only is 16|1 = 17 and enabledInSx is 16|15 = 31.
        /// </summary>
        public enum WirelessLinkPolicyType
        {
            disabled = 0,
            enabledInS0Only = 1 << 4 | 1,
            enabledInSx = 1 << 4 | 15,
        }

        private AmtSystem m_computer = null;
        private WirelessLinkPolicyType m_linkPolicy;
        
        public SetWirelessManagementTask(Object args)
            : base(args)
        {
            Mandotary = false;
            // Unboxing throws when args is null or is a boxed value that does not convert to this
            // enum.
            m_linkPolicy = (WirelessLinkPolicyType)args;
        }
        
        public override bool PreExecute()
        {
            bool ret = false;
            if (base.PreExecute())
            {
                m_computer = this.m_wrapper.Amt;
                if (m_computer == null || m_computer.State != AmtSystemObjState.AMT_SYSTEM_STATE_CONNECTED)
                {
                    this.LastErrorMessage = String.Format(Properties.Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
                    Error = enumTaskError.amtNotConnectedErr;
                }
                else
                {
                    ret = true;
                }
            }
            if (!ret)
                Status = enumTaskStatus.failed;

            return ret;
        }

        /// <summary>
        /// Reads the interface descriptor and treats a null result the same as a thrown exception.
        /// It returns true only when a descriptor was obtained.
        /// </summary>
        bool GetExistingInterfaceDescriptor(out InterfaceDescriptorGetType itfDescriptor)
        {
            int retryTimes = 0;
            itfDescriptor = null;
            while (true)
            {
                try
                {
                    // The cache is cleared before every attempt, including the retry, so the read
                    // is not served from an earlier result.
                    m_computer.Network.Wireless.ClearCache();
                    itfDescriptor = m_computer.Network.Wireless.GetInterfaceSettings();
                }
                catch (Exception e1)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "Network.Wireless.GetInterfaceSettings", "Exception : {0}", e1.Message);
                    itfDescriptor = null;
                }

                // Ends after success, after the second attempt, or when the network check fails,
                // so there are at most two reads.
                if (itfDescriptor != null || retryTimes == 1 || CheckNetworkings() == false)
                    break;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "Network.Wireless.GetInterfaceSettings", "Failed. Retry after 3 seconds...");

                retryTimes++;
                System.Threading.Thread.Sleep(3000);
            }

            return (itfDescriptor != null);
        }

        /// <summary>
        /// Writes the descriptor. Exceptions count as AMT_ERROR, and only AMT_SUCCESS gives true.
        /// </summary>
        bool SetWirelessInterfaceSettings(InterfaceDescriptorSetType st)
        {
            int retryTimes = 0;

            AmtCallStatus status = AmtCallStatus.AMT_INVALID_REQUEST;

            while (true)
            {
                try
                {
                    status = m_computer.Network.Wireless.SetInterfaceSettings(st);
                }
                catch (Exception e1)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "Network.Wireless.SetInterfaceSettings", "Exception : {0}", e1.Message);
                    status = AmtCallStatus.AMT_ERROR;
                }

                if ( status == AmtCallStatus.AMT_SUCCESS || retryTimes == 1 || CheckNetworkings() == false)
                {
                    break;
                }

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "Network.Wireless.SetInterfaceSettings", "Failed. Retry after 3 seconds...");

                retryTimes++;
                System.Threading.Thread.Sleep(3000);
            }

            return (status == AmtCallStatus.AMT_SUCCESS);
        }
        
        public override bool Execute()
        {
            this.Status = enumTaskStatus.inProgress;
            // Starts true so that a policy that already matches counts as success without any
            // write.
            bool ret = true;

            // 1 Get exsiting interfaceDescriptor
            InterfaceDescriptorGetType itfDescriptor;
            if (GetExistingInterfaceDescriptor(out itfDescriptor) == false)
            {
                this.LastErrorMessage = Properties.Resources.strGetExistingWirelessSettingsErr;
                Error = enumTaskError.getExistingInterfaceDescriptorErr;
                return false;
            }

            // Compares the stored policy with the enum's integer value, for example 17 for
            // enabledInS0Only.
            if (itfDescriptor.LinkPolicy != (int)m_linkPolicy)
            {
                InterfaceDescriptorSetType st = new InterfaceDescriptorSetType();
                // Only the link policy is meant to change: the mode is copied from the current
                // descriptor, and no IPv4 parameters are sent.
                st.IPv4Parameters = null;
                st.InterfaceMode = itfDescriptor.InterfaceMode;
                st.LinkPolicy = (byte)m_linkPolicy;

                ret = SetWirelessInterfaceSettings(st);

                if (!ret)
                {
                    LastErrorMessage = Properties.Resources.strSetWirelessSettingsErr;
                    Error = enumTaskError.setWirelessInterfaceDescriptorErr;
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Releases the reference taken in PreExecute and always returns true.
        /// </summary>
        public override bool PostExecute()
        {
            this.m_computer = null;
            base.PostExecute();
            return true;
        }
        public override String ToString()
        {
            return String.Format("Set wireless interface management");
        }
    }
}
