/*
 * Builds the bindable model behind one computer icon in a filmstrip: icon kind, background and
 * error state, display name, IP address, system ID, usage list and a multi-line tooltip. The first
 * constructor derives all of these from a MachineBaseInfo record. It takes the manageability
 * capability, machine type, online and power state, server error code and SKU into account. The
 * second constructor covers devices known only by an IP address, either a router or access point
 * or an unknown device. After construction, each property setter stores a new value and raises
 * PropertyChanged with its own name only when the value actually differs.
 */
using System;
using System.ComponentModel;
using MelsaVex.Helper;
using Constant = MelsaVex.Helper.Constant;
using Utility = MelsaVex.Helper.Utility;
using iSBNetworkHealthUtility.Properties;
using ISBNetworkHealthUtility.DataCache;


namespace iSBNetworkHealthUtility
{
    public class FilmstripIconDataSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Memeber variable
        /// </summary>
        protected enumComputerIconType m_eComputerIconType;
        protected string m_strFriendlyName;
        protected string m_strIPAddress;
        /// <summary>
        /// For machines this is the record's machineId. For IP-only devices it is a list prefix
        /// joined to the IP address.
        /// </summary>
        protected string m_strSystemID;
        protected enumComputerIconBackground m_eComputerIconBackground;
        /// <summary>
        /// Holds several lines of text, all built once in a constructor. The setter replaces the
        /// whole text.
        /// </summary>
        protected string m_strToolTip;
        /// <summary>
        /// Records which list the icon belongs to. The second constructor also uses it to pick the
        /// system ID prefix and the tooltip.
        /// </summary>
        protected enumUsageListID m_eUsageID;
        /// <summary>
        /// Kept in step with the background by both constructors, each of which maps one from the
        /// other.
        /// </summary>
        protected enumComputerErrorType m_eComputerErrorType;

        /// <summary>
        /// ComputerIconType property
        /// </summary>
        public enumComputerIconType ComputerIconType
        {
            get
            {
                //Get the value of ComputerIconType
                return m_eComputerIconType;
            }
            set
            {
                // Enum Equals compares values, so assigning the current icon type again raises no
                // event.
                if (m_eComputerIconType.Equals(value) != true)
                {
                    //Set the value of ComputerIconType
                    m_eComputerIconType = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("ComputerIconType");
                }
            }
        }

        public enumComputerErrorType ComputerErrorType
        {
            get
            {
                return m_eComputerErrorType;
            }
            set
            {
                // Uses the != operator where the other enum setters call Equals; both notify only
                // on a real change.
                if (m_eComputerErrorType != value)
                {
                    m_eComputerErrorType = value;
                    OnPropertyChanged("ComputerErrorType");
                }
            }
        }
        /// <summary>
        /// UsageIDProperty property
        /// </summary>
        public enumUsageListID UsageIDProperty
        {
            get
            {
                //Get the value of UsageID
                return m_eUsageID;
            }
            set
            {
                // Raises UsageIDProperty only when the list ID actually changes.
                if (m_eUsageID.Equals(value) != true)
                {
                    //Set the value of UsageID
                    m_eUsageID = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("UsageIDProperty");
                }
            }
        }

        /// <summary>
        /// ComputerIconBackground property
        /// </summary>
        public enumComputerIconBackground ComputerIconBackground
        {
            get
            {
                //Get the value of ComputerIconBackground
                return m_eComputerIconBackground;
            }
            set
            {
                // Changing the background here does not update ComputerErrorType; that mapping
                // happens only in the constructors.
                if (m_eComputerIconBackground.Equals(value) != true)
                {
                    //Set the value of ComputerIconBackground
                    m_eComputerIconBackground = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("ComputerIconBackground");
                }
            }
        }

        /// <summary>
        /// FiendlyName property
        /// </summary>
        public string FiendlyNameProperty
        {
            get
            {
                //Get the value of FiendlyName
                return m_strFriendlyName;
            }
            set
            {
                // The comparison is made on the stored name's own Equals, so PropertyChanged fires
                // only when the text differs.
                if (m_strFriendlyName.Equals(value) != true)
                {
                    //Set the value of FiendlyName
                    m_strFriendlyName = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("FiendlyNameProperty");
                }
            }
        }

        /// <summary>
        /// IPAddress property
        /// </summary>
        public string IPAddressProperty
        {
            get
            {
                //Get the value of IPAddress
                return m_strIPAddress;
            }
            set
            {
                // Notifies only on a real change of the address text.
                if (m_strIPAddress.Equals(value) != true)
                {
                    //Set the value of IPAddress
                    m_strIPAddress = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("IPAddressProperty");
                }
            }
        }

        /// <summary>
        /// SystemID property
        /// </summary>
        public string SystemIDProperty
        {
            get
            {
                //Get the value of SystemID
                return m_strSystemID;
            }
            set
            {
                // Notifies only when the system ID text differs.
                if (m_strSystemID.Equals(value) != true)
                {
                    //Set the value of SystemID
                    m_strSystemID = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("SystemIDProperty");
                }
            }
        }

        /// <summary>
        /// ToolTip property
        /// </summary>
        public string ToolTipProperty
        {
            get
            {
                //Get the value of ToolTip
                return m_strToolTip;
            }
            set
            {
                // The static string.Equals accepts null on either side. The tooltip can be null
                // when the second constructor runs for a usage list other than WIP or NCFG.
                if (string.Equals(m_strToolTip, value) != true)
                {
                    //Set the value of ToolTip
                    m_strToolTip = value;

                    //Trigger the property changed event
                    this.OnPropertyChanged("ToolTipProperty");
                }
            }
        }

        /// <summary>
        /// INotifyPropertyChanged member
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Function to trigger the property changed event
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // The local copy guards against the last handler unsubscribing between the null check
            // and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Works in fixed stages. First come the icon type and power text, then the display name
        /// and IP address, then the system ID, background and error type. The tooltip is built
        /// last, because it embeds the name, the IP address and the power text chosen earlier.
        /// </summary>
        public FilmstripIconDataSource(MachineBaseInfo client, enumComputerIconBackground eComputerIconBackground, enumUsageListID eUsageID)
        {
            m_eUsageID = eUsageID;
            string powerStatus = string.Empty;
            
            // Standard capability is the only branch that reads isOnline and amtPowerState. The
            // other branches look only at powerOn.
            if(client.amtCapacity == AMTCapability.standard)
            {
                if(client.machineType == EndpointType.desktop)
                {
                    if(client.isOnline == true)
                    {
                        switch(client.amtPowerState)
                        {
                            // For example, an online desktop reporting powerOn gets vProDesktopOn
                            // and the power-on tooltip line.
                            case AMTPowerstate.powerOn:
                                m_eComputerIconType = enumComputerIconType.vProDesktopOn;
                                powerStatus = Resources.String_MN_ToolTip_PowerOn;
                                break;
                            case AMTPowerstate.sleep:
                                m_eComputerIconType = enumComputerIconType.vProDesktopStandby;
                                powerStatus = Resources.String_MN_ToolTip_Standby;
                                break;
                            case AMTPowerstate.hibernate:
                                m_eComputerIconType = enumComputerIconType.vProDesktopHibernate;
                                powerStatus = Resources.String_MN_ToolTip_Hibernate;
                                break;
                            case AMTPowerstate.powerOff:
                                m_eComputerIconType = enumComputerIconType.vProDesktopOff;
                                powerStatus = Resources.String_MN_ToolTip_PowerOff;
                                break;
                            // A soft power-down is shown exactly like a full power-off, with the
                            // same icon and the same text.
                            case AMTPowerstate.soft_power_down:
                                m_eComputerIconType = enumComputerIconType.vProDesktopOff;
                                powerStatus = Resources.String_MN_ToolTip_PowerOff;
                                break;

                        }
                    }
                    else
                    {
                        // When the machine is offline its power state is not consulted at all, and
                        // it is shown as disconnected.
                        m_eComputerIconType = enumComputerIconType.vProDesktopDisconnected;
                        powerStatus = Resources.String_MN_ToolTip_Disconnected;
                    }
                }
                else
                {
                    if (client.isOnline == true)
                    {
                        // Same mapping as the desktop switch above, using laptop icons. Every
                        // non-desktop machine type takes this branch.
                        switch (client.amtPowerState)
                        {
                            case AMTPowerstate.powerOn:
                                m_eComputerIconType = enumComputerIconType.vProLaptopOn;
                                powerStatus = Resources.String_MN_ToolTip_PowerOn;
                                break;
                            case AMTPowerstate.sleep:
                                m_eComputerIconType = enumComputerIconType.vProLaptopStandby;
                                powerStatus = Resources.String_MN_ToolTip_Standby;
                                break;
                            case AMTPowerstate.hibernate:
                                m_eComputerIconType = enumComputerIconType.vProLaptopHibernate;
                                powerStatus = Resources.String_MN_ToolTip_Hibernate;
                                break;
                            case AMTPowerstate.powerOff:
                                m_eComputerIconType = enumComputerIconType.vProLaptopOff;
                                powerStatus = Resources.String_MN_ToolTip_PowerOff;
                                break;
                            case AMTPowerstate.soft_power_down:
                                m_eComputerIconType = enumComputerIconType.vProLaptopOff;
                                powerStatus = Resources.String_MN_ToolTip_PowerOff;
                                break;
                        }
                    }
                    else
                    {
                        m_eComputerIconType = enumComputerIconType.vProLaptopDisconnected;
                        powerStatus = Resources.String_MN_ToolTip_Disconnected;
                    }
                }
            }
            else if (client.amtCapacity == AMTCapability.notConfigured)
            {
                if (client.machineType == EndpointType.desktop)
                {
                    // Not-configured machines still get vPro icons, but only powerOn decides
                    // between On and Disconnected. The off case uses the combined
                    // power-off-disconnected text.
                    if(client.powerOn == true)
                    {
                        m_eComputerIconType = enumComputerIconType.vProDesktopOn;
                        powerStatus = Resources.String_MN_ToolTip_PowerOn;
                    }
                    else
                    {
                        m_eComputerIconType = enumComputerIconType.vProDesktopDisconnected;
                        powerStatus = Resources.String_MN_ToolTip_PowerOffDisconnected;
                    }
                }
                else
                {
                    if (client.powerOn == true)
                    {
                        m_eComputerIconType = enumComputerIconType.vProLaptopOn;
                        powerStatus = Resources.String_MN_ToolTip_PowerOn;
                    }
                    else
                    {
                        m_eComputerIconType = enumComputerIconType.vProLaptopDisconnected;
                        powerStatus = Resources.String_MN_ToolTip_PowerOffDisconnected;
                    }
                }
            }
            else
            {
                // Every remaining capability value reaches this branch and gets legacy icons. That
                // includes none and enterprise.
                if (client.machineType == EndpointType.desktop)
                {
                    if (client.powerOn)
                    {
                        m_eComputerIconType = enumComputerIconType.LegacyDesktopOn;
                        powerStatus = Resources.String_MN_ToolTip_PowerOn;
                    }
                    else
                    {
                        m_eComputerIconType = enumComputerIconType.LegacyDesktopOff;
                        powerStatus = Resources.String_MN_ToolTip_PowerOffDisconnected;
                    }
                }
                else
                {
                    if (client.powerOn)
                    {
                        m_eComputerIconType = enumComputerIconType.LegacyLaptopOn;
                        powerStatus = Resources.String_MN_ToolTip_PowerOn;
                    }
                    else
                    {
                        m_eComputerIconType = enumComputerIconType.LegacyLaptopOff;
                        powerStatus = Resources.String_MN_ToolTip_PowerOffDisconnected;
                    }
                }
            }  

            // Falls back to the host name only when friendlyName is null. An empty friendly name
            // is kept as it is.
            m_strFriendlyName = client.friendlyName != null ? client.friendlyName : client.hostName;

            // For example, an online machine that is powered on with an empty ipAddress shows
            // amtIPAddress. An online machine that is powered off also shows amtIPAddress. An
            // offline machine shows an empty address.
            if (client.isOnline == true)
            {
                if (client.powerOn == true)
                {
                    if (client.ipAddress == null || client.ipAddress == string.Empty)
                    {
                        m_strIPAddress = client.amtIPAddress;
                    }
                    else
                    {
                        m_strIPAddress = client.ipAddress;
                    }
                }
                else
                {
                    m_strIPAddress = client.amtIPAddress;
                }
            }
            else
            {
                m_strIPAddress = string.Empty;
            }

            m_strSystemID = client.machineId;
            m_eComputerIconBackground = eComputerIconBackground;

            // Derives the error type from the caller's background. A background outside the four
            // listed values leaves the field at its default.
            switch (m_eComputerIconBackground)
            {
                case enumComputerIconBackground.None:
                    m_eComputerErrorType = enumComputerErrorType.errNone;
                    break;
                case enumComputerIconBackground.Violation:
                    m_eComputerErrorType = enumComputerErrorType.errGenericRed;
                    break;
                case enumComputerIconBackground.Warning:
                    m_eComputerErrorType = enumComputerErrorType.errGenericYellow;
                    break;
                case enumComputerIconBackground.NotSupported:
                    m_eComputerErrorType = enumComputerErrorType.errNotSupported;
                    break;
            }

            // These server error codes are checked after the background mapping, so they override
            // it. A code of -2 gives a password mismatch and -3 gives a time mismatch, whatever
            // background was passed.
            if(client.itdSvrErrorCode == -2)
            {
                m_eComputerErrorType = enumComputerErrorType.errPasswordMismatch;
            }
            else if(client.itdSvrErrorCode == -3)
            {
                m_eComputerErrorType = enumComputerErrorType.errTimeMismatch;
            }


            // Set tooltip
            if (client.amtCapacity == AMTCapability.none)
            {
                // With no capability, the platform SKU chooses between two non-vPro texts.
                // AMTNotSupportedOn44 selects the variant text.
                Constant.AmtErrorCode enumAmtError = Constant.PlatformSKU.GetAmtErrorCode(client.platformSKU);
                if (enumAmtError == Constant.AmtErrorCode.AMTNotSupportedOn44)
                {
                    m_strToolTip = Resources.String_MN_ToolTip_nonvProB43;
                }
                else
                {
                    m_strToolTip = Resources.String_MN_ToolTip_nonvPro;
                }
            }
            else if (client.amtCapacity == AMTCapability.enterprise)
            {
                // Enterprise machines always get the plain vPro text, with no wireless or SKU
                // check.
                m_strToolTip = Resources.String_MN_ToolTip_vPro;
            }
            else
            {
                // A wireless connection failure takes precedence over the SKU text for standard,
                // not-configured and any other capability.
                if (client.AmtConnectionErrorCode == Constant.AmtErrorCode.AmtConnectionFailedWireless)
                {
                    m_strToolTip = Resources.String_MN_ToolTip_AmtNotAvailableOverWireless;
                }
                else
                {
                    // An amtSku value outside these four cases leaves the tooltip unset before the
                    // detail lines are appended.
                    switch (client.amtSku)
                    {
                        case Utility.AMTSKU.AMT_1:
                            m_strToolTip = Resources.String_MN_ToolTip_vPro;
                            break;
                        case Utility.AMTSKU.SMB_2:
                            m_strToolTip = Resources.String_MN_ToolTip_vProSM;
                            break;
                        case Utility.AMTSKU.AMT_3:
                            m_strToolTip = Resources.String_MN_ToolTip_vProLevel3Upgrade;
                            break;
                        case Utility.AMTSKU.Unknown:
                            m_strToolTip = Resources.String_MN_ToolTip_vProUnknown;
                            break;
                    }						
                }
            }

            // Appends one labelled line for each detail, in a fixed order: friendly name, host
            // name, IP, MAC, OS, then the power status. For example, an offline machine ends up
            // with an empty IP line.
            m_strToolTip += "\n"
                                        + Resources.String_MN_ToolTip_FriendlyName
                                        + m_strFriendlyName
                                        + "\n";

            m_strToolTip += Resources.String_MN_ToolTip_HostName
                                        + client.hostName
                                        + "\n";

            m_strToolTip += Resources.String_MN_ToolTip_IP
                                        + m_strIPAddress
                                        + "\n";

            m_strToolTip += Resources.String_MN_ToolTip_MAC
                                        + client.macAddress
                                        + "\n";

            m_strToolTip += Resources.String_MN_ToolTip_OS
                                        + client.os
                                        + "\n";

            // powerStatus is whatever the icon stage chose. It stays empty if no case there
            // matched.
            m_strToolTip += powerStatus
                                        + "\n";

            // The hint comes last and adds no trailing newline.
            m_strToolTip += Resources.String_MN_ToolTip_Hint;

        }


        /// <summary>
        /// Used for devices that have no MachineBaseInfo. Only an IP address, an error type, a
        /// usage list and a router flag are known.
        /// </summary>
        public FilmstripIconDataSource(string IPAddress, enumComputerErrorType enumErrorType, enumUsageListID eUsageID, bool bRouterOrAP)
        {
            m_eUsageID = eUsageID;

            if (bRouterOrAP)
            {
                // A router or access point ignores enumErrorType and always shows no error
                // background.
                m_eComputerIconType = enumComputerIconType.Router;
                m_eComputerIconBackground = enumComputerIconBackground.None;
                m_eComputerErrorType = enumComputerErrorType.errNone;
                m_strFriendlyName = Resources.String_MN_RouterOrAPName;
            }
            else
            {
                m_eComputerIconType = enumComputerIconType.UnknownDevice;
                m_eComputerErrorType = enumErrorType;
                // Reverses the first constructor's mapping. Password and time mismatches both show
                // the Violation background, the same as a generic red error.
                switch (m_eComputerErrorType)
                {
                    case enumComputerErrorType.errNone:
                        m_eComputerIconBackground = enumComputerIconBackground.None;
                        break;
                    case enumComputerErrorType.errGenericRed:
                    case enumComputerErrorType.errPasswordMismatch:
                    case enumComputerErrorType.errTimeMismatch:
                        m_eComputerIconBackground = enumComputerIconBackground.Violation;
                        break;
                    case enumComputerErrorType.errGenericYellow:
                        m_eComputerIconBackground = enumComputerIconBackground.Warning;
                        break;
                    case enumComputerErrorType.errNotSupported:
                        m_eComputerIconBackground = enumComputerIconBackground.NotSupported;
                        break;
                }
                m_strFriendlyName = Resources.String_MN_UnknownName;
            }

            m_strIPAddress = IPAddress;

            // The system ID is a list prefix followed by the address. For example, "WIP" and an
            // address "x" give "WIPx".
            if (eUsageID == enumUsageListID.WIPList)
            {
                m_strSystemID = "WIP";
                m_strToolTip = Resources.String_MN_ToolTip_DiscoveryWIP;
            }
            else if(eUsageID == enumUsageListID.NCFGList)
            {
                m_strSystemID = "NCFG";
                // On the NCFG list a router gets its own tooltip, and an unknown device gets the
                // NCFG text.
                if(bRouterOrAP)
                    m_strToolTip = Resources.String_MN_ToolTip_Router;
                else
                    m_strToolTip = Resources.String_MN_ToolTip_NCFG;
            }

            // On any other list the prefix and tooltip stay null. Concatenating null with a string
            // yields the other operand, so the system ID becomes the address alone.
            m_strSystemID += IPAddress;
        }
    }
}
