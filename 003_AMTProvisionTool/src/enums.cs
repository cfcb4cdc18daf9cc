using System;

namespace AMTProvisionTool
{
    /// <summary>
    /// Provisioned type enumeration.
    /// </summary>
    public enum enumProvisionedType
    {
        /// <summary>
        /// Non-AMT system.
        /// </summary>
        dumbAmtProvision = 0,
        /// <summary>
        /// Amt 5.x system.
        /// </summary>
        amt5xProvision = 1,
        /// <summary>
        /// Amt 4.x system.
        /// </summary>
        amt4xProvision = 4,
        /// <summary>
        /// Amt 3.x system.
        /// </summary>
        amt3xProvision = 2,
        /// <summary>
        /// Amt piketon system.
        /// </summary>
        amtPiketonProvision = 6,
        /// <summary>
        /// Amt Calpella system.
        /// </summary>
        amtCalpellaProvision = 5,
        /// <summary>
        /// Values are assigned explicitly and do not follow version order, e.g. 3.x is 2 and 4.x is
        /// 4. Reordering members keeps their numbers, but numeric comparisons cannot stand for
        /// version order.
        /// </summary>
        IsvProvisioned = 3,
        /// <summary>
        /// Sentinel kept outside the range 0 to 6 used above.
        /// </summary>
        none = 255
    }

    /// <summary>
    /// Power on status enumeration.
    /// </summary>
    public enum enumPowerOnStatus
    {
        /// <summary>
        /// Numbered implicitly from 0 to 11 in declaration order, so the mobile variants start at
        /// 7. Inserting a member shifts every later value.
        /// </summary>
        OnInS0,
        OnInS0S3,
        OnInS0S3S4S5,
        OnInS0MeWolInS3,
        OnInS0MeWolInS3S4S5,
        OnInS0S3S4S5OffAfterPowerloss,
        OnInS0MeWolInS3S4S5OffAfterPowerloss,
        MobileOnInS0,
        MobileOnInS0_S3AC,
        MobileOnInS0_S3S4S5AC,
        MobileOnInS0_MEWAKEINS3AC,
        MobileOnInS0_MEWAKEINS3S4S5AC,
    }

    /// <summary>
    /// Generic class of task status
    /// </summary>
    public enum enumTaskStatus
    {
        /// <summary>
        /// notStarted is 0, so it is the value of an unset field.
        /// </summary>
        notStarted,
        inProgress,
        ok,
        failed
    }

    /// <summary>
    /// Task error code type
    /// </summary>
    public enum enumTaskError
    {
        /// <summary>
        /// No error
        /// </summary>
        none,
        /// <summary>
        /// Error in configuring amt with ISBNHU library
        /// </summary>
        pushConfigErr,

        /// <summary>
        /// Error in connecting AMT with admin account
        /// </summary>
        connectAmtWithAdminErr,
        /// <summary>
        /// Error in connecting AMT with monitor account
        /// </summary>
        connectAmtWithMonitorErr,
        /// <summary>
        /// Error in connecting AMT with remediation account
        /// </summary>
        connectAmtWithRemediationErr,
        /// <summary>
        /// Error in getting the AMT admin account password from the local
        /// PC storage, this is only for sigle unprovision.
        /// </summary>
        uncoverAdminPasswordErr,
        /// <summary>
        /// Error of disconnecting AMT
        /// </summary>
        disconnectAmtErr,

        /// <summary>
        /// Error in adding user
        /// </summary>
        addUserErr,
        /// <summary>
        /// Error in adding WatchDog
        /// </summary>
        addWatchdogErr,
        /// <summary>
        /// Error in checking the reflector
        /// </summary>
        checkReflectorErr,
        /// <summary>
        /// Error in disabling web interface
        /// </summary>
        disableWebInterfaceErr,
        /// <summary>
        /// Error in setting power on status
        /// </summary>
        setPowerOnStatusErr,
        /// <summary>
        /// Error in setting AMT admin password
        /// </summary>
        setAdminPasswordErr,
        /// <summary>
        /// Error in setting PING response
        /// </summary>
        setPingResponseErr,
        /// <summary>
        /// Numbered implicitly, so this is 14. Inserting a code anywhere above shifts every later
        /// value.
        /// </summary>
        enableAmtInterfacesErr,
        /// <summary>
        /// Error in setting event log time
        /// </summary>
        setEventLogTimeErr,
        /// <summary>
        /// Error in storing AMT monitor/remediatin account password to file
        /// </summary>
        storeMepasswordErr,

        /// <summary>
        /// Error in checking the input parameters
        /// </summary>
        paramsErr,
        /// <summary>
        /// Error in checking the existing ITD account
        /// </summary>
        itdAccountErr,
        /// <summary>
        /// Error in checking the existing admin password
        /// </summary>
        adminAccountErr,
        /// <summary>
        /// Only if AMT fails at one "Connect AMT" step, then this error is thrown 
        /// in the next connect step
        /// </summary>
        amtNotConnectedErr,
        /// <summary>
        /// Error in checking the reflector
        /// </summary>
        reflectorErr,
        /// <summary>
        /// Error in checking the existing remediation account
        /// </summary>
        remediationAccountErr,
        pidPpsErr,
        check3rdOverwritableParamsErr,
        check3rdWatchdogsErr,
        amtNicDisconnectedErr,
        reflectorLostErr,
        domainSuffixErr,
        getEnvironmentDetectionErr,
        setEnvironmentDetectionErr,
        domainSuffixListOverflow,      // The domain suffix list exceed the maximum size
        getExistingInterfaceDescriptorErr,
        setWirelessInterfaceDescriptorErr,
        setVpnRoutingErr,
        checkEnvDnslistErr,
        /// <summary>
        /// Last member, 36. New codes added before it change its value.
        /// </summary>
        otherErr
    }

    /// <summary>
    /// Numbered implicitly 0 to 5 and not aligned with enumProvisionedType, e.g. amt3 is 1 here but
    /// amt3xProvision is 2. Convert between them by mapping, not by casting.
    /// </summary>
    public enum AmtType
    {
        /// <summary>
        /// A platform without Intel Active Management Technology or with Intel AMT disabled or not activated
        /// </summary>
        dumb,
        /// <summary>
        /// Intel AMT 3.0
        /// </summary>
        amt3,
        /// <summary>
        /// Intel AMT 4.0
        /// </summary>
        amt4,
        /// <summary>
        /// Intel AMT 5.0
        /// </summary>
        amt5,
        /// <summary>
        /// amtPiketon is 4 and amtCalpella is 5 by position. unknown is pinned at 255, so members
        /// can be added before it without collision.
        /// </summary>
        amtPiketon,
        amtCalpella,
        /// <summary>
        /// Unknown AMT type for current implementation
        /// </summary>
        unknown = 255
    }

    /// <summary>
    /// Flag enum representing the BinFile validation status
    /// </summary>
    [Flags()]
    public enum BinFileStatus
    {
        /// <summary>
        /// There is an valid bin file to make the prerequisite of amt setup process
        /// </summary>
        OK = 0x0,
        /// <summary>
        /// There is no bin file
        /// </summary>
        NotFound = 0x1,
        /// <summary>
        /// The file is fragmented
        /// </summary>
        Fragmented = 0x2,
        /// <summary>
        /// The main buffer of the file does not begin on LBA 0 of the USB stick
        /// </summary>
        NotAtLBA0 = 0x4,
        /// <summary>
        /// This warning may hide other warnings
        /// </summary>
        UnknownProblem = 0x8
    }

    /// <summary>
    /// AMT type enumeration
    /// </summary>
    public enum enumAccountType
    {
        /// <summary>
        /// admin is 0, so it is the value of an unset field.
        /// </summary>
        admin, remediation, monitor, agentPresence
    }

    public enum enumReflectorSeekStatus
    {
        /// <summary>
        /// notStarted is 0, so it is the value of an unset field.
        /// </summary>
        notStarted, seeking, registering, unRegistering, registered
    }

    enum AmtPasswordCtrlToolTipType
    {
        /// <summary>
        /// Not marked [Flags]. capsOn is 0, which is also the default, and all is 0xFF rather than
        /// capsOn | maxLength, which would be 0x1.
        /// </summary>
        capsOn = 0x0,
        maxLength = 0x1,
        all = 0xFF
    }

    public enum enumPhaseEndType
    {
        /// <summary>
        /// Starts at 1, so the default value 0 is no phase at all.
        /// </summary>
        phase1End = 1,
        phase2End = 2
    }
}
