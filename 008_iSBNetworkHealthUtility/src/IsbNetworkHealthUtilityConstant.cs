/*
 * Declares the shared codes and display categories used across the utility, together with one
 * small data struct; nothing here runs any logic. Every DHCI enum gives each member an explicit
 * value, so its integers do not depend on declaration order. The other enums number from zero in
 * declaration order unless a member sets its own value. For those, reordering members changes the
 * stored integers.
 */
namespace iSBNetworkHealthUtility
{
    public enum enmuDHCI_PolicyGroupIds
    {
        DHCI_GID_GeneralPolicy = 0x00,
        DHCI_GID_DevicePolicy = 0x01,
        DHCI_GID_UserPolicy = 0x02,
        DHCI_GID_RemotePolicy = 0x03
    }
    public enum enumDHCI_UserPolicyDataIds
    {
        DHCI_PDID_USR_LocalAdminPrimaryAuthPolicy = 0x00,
        DHCI_PDID_USR_LocalAdminRecoveryAuthPolicy = 0x01,
        DHCI_PDID_USR_OperatorPrimaryAuthPolicy = 0x02,
        DHCI_PDID_USR_OperatorRecoveryAuthPolicy = 0x03,
        DHCI_PDID_USR_TokenResetFrequencyPolicy = 0x04
    }
    public enum enumDHCI_CredentialType
    {
        DHCI_CR_NoCredential = 0x00, // Default no value for DHCI credential
        DHCI_CR_Passphrase = 0x01,
        DHCI_CR_UsbToken_Passphrase = 0x02,
        DHCI_CR_Smartcard_Passphrase = 0x03,
        DHCI_CR_Biometric = 0x04,
        DHCI_CR_Biometricy_Passphrase = 0x05,
        /// <summary>
        /// The codes jump from the 0x00–0x05 run to 0x80, 0x100 and 0x1000, so an integer such as
        /// 0x06 cast to this type gives an unnamed value.
        /// </summary>
        DHCI_CR_RCVR_3SecQuestion = 0x80,
        DHCI_CR_REM_PlatformToken = 0x100,
        DHCI_CR_CUST_CredentialType = 0x1000
    };
    public enum enumDHCI_DeviceOpState
    {
        /// <summary>
        /// The leading zeros are only formatting, because C# has no octal literals, so these values
        /// are 0 through 4.
        /// </summary>
        DHCI_OP_DEVICE_BOUND           = 00,
        DHCI_OP_ENABLE_IN_PROGRESS     = 01,
        DHCI_OP_DEVICE_READY           = 02,
        DHCI_OP_DISABLE_IN_PROGRESS    = 03,
        DHCI_OP_MIGRATION_IN_PROGRESS  = 04,
    };
    public enum enumDHCI_ConfigurationState
    {
        DHCI_CFG_NOT_CONFIGURED    = 0x00,
        DHCI_CFG_INELIGIBLE        = 0x01,
        DHCI_CFG_CONFIGURED        = 0x02,
        DHCI_CFG_PASS_THROUGH      = 0x03,
        DHCI_CFG_READY_FOR_IMPORT  = 0x04
    };
    /// <summary>
    /// Because this is a struct, assignment copies it, and a default instance has all three strings
    /// null.
    /// </summary>
    public struct AutoUpdateInfo
    {
        public string m_strURL;
        public string m_strVersion;
        public string m_strType;
    };
    public enum enumGenericColorRating
    {
        /// <summary>
        /// None is 0, so a default or uninitialised field of this type reads as None.
        /// </summary>
        None,
        Green,
        Yellow,
        Red,
        Gray,
        NotSupport,
    }
    public enum enumThreeState
    {
        Unchecked,
        Intermediate,
        Checked
    };
    public enum enumGenericStatus
    {
        /// <summary>
        /// NotAvailable is 0, so it is the default value of this type.
        /// </summary>
        NotAvailable,
        NotConfigured,
        Disabled,
        Enabled,
        Running,
        Error1,
        Error2,
    };
    public enum enumComputerErrorType
    {
        errNone,
        errGenericRed,
        errGenericYellow,
        errNotSupported,
        errPasswordMismatch,
        errTimeMismatch
    };
    public enum enumComputerIconBackground
    {
        Violation,
        Warning,
        NotSupported,
        None
    };
    public enum enumComputerIconType
    {
        /// <summary>
        /// The values depend on position: desktop states are 0–4, laptop states 5–9, the legacy
        /// entries 10–13, Router 14 and UnknownDevice 15.
        /// </summary>
        vProDesktopOn,
        vProDesktopStandby,
        vProDesktopHibernate,
        vProDesktopOff,
        vProDesktopDisconnected,
        
        vProLaptopOn,
        vProLaptopStandby,
        vProLaptopHibernate,
        vProLaptopOff,
        vProLaptopDisconnected,
        
        LegacyDesktopOn,
        LegacyDesktopOff,
        LegacyLaptopOn,
        LegacyLaptopOff,
        Router,
        UnknownDevice
    };

    public enum enumHDEncryptionState
    {
        NotConfigure,
        Encrypted,
        Decrypted
    };
    public enum enumUsageListID
    {
        HDEncryption,
        Backup,
        UsbBlocking,
        SecurityCenter,
        PowerUsage,
        HDSpace,
        /// <summary>
        /// The explicit 100 moves the count forward for the members after it, so NCFGList is 101
        /// and ComputerAsset is 102.
        /// </summary>
        WIPList = 100,
        NCFGList,
        ComputerAsset
    };
    // 1.0 client state
    public enum enumITDClientState
    {
        /// <summary>
        /// Unknown is 0, so it is the default, and the following members take 1 through 8, ending
        /// with ITD1_0 = 8.
        /// </summary>
        Unknown = 0,
        SrvOn_AmtOn,
        SrvOn_AmtOff_NotSupport,
        SrvOn_AmtOff_NotConfigured,
        SrvOff_AmtOn_AmtS0,
        SrvOff_AmtOn_AmtSx,
        Legacy,
        Offline,
        ITD1_0,
    };
}
