namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Tray icon modes and mode elements: the user byte, the local management byte, the dashboard
    /// byte and the health byte of Constants.cs (TrayIconModeElement, TrayIconMode).
    /// </summary>
    public enum eTrayIconMode : long
    {
        TrayIconMode_NonAdminUser = TrayIconMode.IM_NON_ADMIN_USER,
        TrayIconMode_NonITDOwnerSecondAdminGroupUser = TrayIconMode.IM_SECOND_ADMIN_USER,
        TrayIconMode_NonActivated = TrayIconMode.IM_NON_ACTIVATED,

        TrayIconMode_EnabledEndpoint = TrayIconMode.IM_ENABLED_ENDPOINT,
        TrayIconMode_EnabledDashboard = TrayIconMode.IM_ENABLED_DASHBOARD,
        TrayIconMode_EnabledDashboardQuering = TrayIconMode.IM_ENABLED_DASHBOARD_QUERYING,
        TrayIconMode_EnabledDashboardHealth = TrayIconMode.IM_ENABLED_DASHBOARD_HEALTH,
        TrayIconMode_EnabledDashboardWarning = TrayIconMode.IM_ENABLED_DASHBOARD_WARNING,
        TrayIconMode_EnabledDashboardUnHealth = TrayIconMode.IM_ENABLED_DASHBOARD_UNHEALTH,

        TrayIconMode_DisabledEndpoint = TrayIconMode.IM_DISABLED_ENDPOINT,
        TrayIconMode_DisabledDashboard = TrayIconMode.IM_DISABLED_DASHBOARD,
        TrayIconMode_DisabledDashboardQuering = TrayIconMode.IM_DISABLED_DASHBOARD_QUERYING,
        TrayIconMode_DisabledDashboardHealth = TrayIconMode.IM_DISABLED_DASHBOARD_HEALTH,
        TrayIconMode_DisabledDashboardWarning = TrayIconMode.IM_DISABLED_DASHBOARD_WARNING,
        TrayIconMode_DisabledDashboardUnHealth = TrayIconMode.IM_DISABLED_DASHBOARD_UNHEALTH,

        TrayIconMode_EnabledLocalMgmt = TrayIconModeElement.IME_LMM_ENABLED,
        TrayIconMode_DisabledLocalMgmt = TrayIconModeElement.IME_LMM_DISABLED,

        TrayIconMode_Dashboard = TrayIconModeElement.IME_DM_DASHBOARD,
        TrayIconMode_Endpoint = TrayIconModeElement.IME_DM_ENDPOINT,

        TrayIconMode_EndpointOnly = TrayIconModeElement.IME_NHM_EP,
        TrayIconMode_DashboardWithoutCredential = TrayIconModeElement.IME_NHM_DB_NO_WMI_CREDENTIAL,
        TrayIconMode_DashboardQuerying = TrayIconModeElement.IME_NHM_DB_QUERYING,
        TrayIconMode_DashboardAllGood = TrayIconModeElement.IME_NHM_DB_HEALTH,
        TrayIconMode_DashboardPasswordInvalid = TrayIconModeElement.IME_NHM_DB_WARNING,
        TrayIconMode_DashboardCommLost = TrayIconModeElement.IME_NHM_DB_UNHEALTH,

        /// <summary>The health bits alone give the icon's border colour.</summary>
        TrayIconMode_IconBorderOK = TrayIconModeElement.IME_NHM_DB_HEALTH & TrayIconModeElement.IME_NHM_MASK,
        TrayIconMode_IconBorderWarning = TrayIconModeElement.IME_NHM_DB_WARNING & TrayIconModeElement.IME_NHM_MASK,
        TrayIconMode_IconBorderUnhealthy = TrayIconModeElement.IME_NHM_DB_UNHEALTH & TrayIconModeElement.IME_NHM_MASK
    }

    public enum eTrayIconModeMask : long
    {
        IconBorderColorMask = TrayIconModeElement.IME_NHM_MASK,
        IconAnimationMask = TrayIconModeElement.IME_LMM_MASK,
        EndpointSelectionMask = TrayIconModeElement.IME_DM_MASK | TrayIconModeElement.IME_NHM_MASK
    }

    /// <summary>
    /// Button sets and message kinds of the generic dialogs. A button style is a mask of the
    /// dialog's own enumButtons bits; the message kind lies above them.
    /// </summary>
    public enum eDlgBoxFormat
    {
        /// <summary>OK, Cancel and Remind later (DialogGenericAskPermission).</summary>
        Button_Style2 = 0x07,
        /// <summary>Cancel and Re-enter password (DialogGenericMsgBox2).</summary>
        Button_Style3 = 0x42,
        MessageType_Error = 0x100,
        MessageType_Information = 0x200
    }
}
