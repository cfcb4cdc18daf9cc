/*
 * Holds an asset summary for one system as bindable properties. It has one not-available text, and
 * for each of eight items (computer system, processor, operating system, AMT presence, memory,
 * hard disk size, battery and UUID) a bool telling whether the item is supported plus a string
 * holding its value. Every setter compares the new value with the stored one through Equals,
 * assigns it only on a difference and then calls OnPropertyChanged with the property's own name,
 * so writing the same value twice gives at most one notification. The constructor empties every
 * string and chooses which items start supported.
 */
using System;

namespace iSBNetworkHealthUtility
{
    public class SystemAssetDataSource : HightsvilleExpanderDataSource
    {
        /// <summary>
        /// A single not-available text for the whole source; unlike the per-item strings it has no
        /// matching support flag.
        /// </summary>
        protected string m_strNotAvailableText;

        /// <summary>
        /// Each item from here on uses a pair of fields: an IsSupport flag and the string with the
        /// item's value. The two are changed through separate properties, so a caller sets the flag
        /// and the text independently of each other.
        /// </summary>
        protected bool m_bIsSupportComputerSystem;
        protected string m_strComputerSystem;

        protected bool m_bIsSupportProcess;
        protected string m_strProcessor;

        protected bool m_bIsSupportOperatingSystem;
        protected string m_strOperatingSystem;

        protected bool m_bIsSupportAmtPresent;
        protected string m_strAmtPresent;

        protected bool m_bIsSupportMemory;
        protected string m_strMemory;

        /// <summary>
        /// The hard disk pair is the one whose names diverge: its flag is the HD flag, but its
        /// value is the media maximum size text exposed as MediaMaxSizeProperty.
        /// </summary>
        protected bool m_bIsSupportHD;
        protected string m_strMediaMaxSize;

        protected bool m_bIsSupportBattery;
        protected string m_strBatteryInfo;

        protected bool m_bIsSupportUUID;
        protected string m_strUUID;

        /// <summary>
        /// String.Equals compares by content, so assigning an equal but separate string instance
        /// leaves the field as it is and raises no notification.
        /// </summary>
        public string NotAvailableTextProperty
        {
            get { return m_strNotAvailableText; }
            set
            {
                if (!m_strNotAvailableText.Equals(value))
                {
                    m_strNotAvailableText = value;

                    OnPropertyChanged("NotAvailableTextProperty");
                }
            }
        }

        /// <summary>
        /// Bool.Equals compares values, so setting the flag to its current value changes nothing
        /// and notifies no one; only a flip between true and false raises a notification.
        /// </summary>
        public bool IsSupportComputerSystemProperty
        {
            get { return m_bIsSupportComputerSystem; }
            set
            {
                if (!m_bIsSupportComputerSystem.Equals(value))
                {
                    m_bIsSupportComputerSystem = value;
                    OnPropertyChanged("IsSupportComputerSystemProperty");
                }
            }
        }

        /// <summary>
        /// This is property for Computer System.
        /// </summary>
        public string ComputerSystemProperty
        {
            get { return m_strComputerSystem; }
            set
            {
                if (!m_strComputerSystem.Equals(value))
                {
                    m_strComputerSystem = value;
                    OnPropertyChanged("ComputerSystemProperty");
                }
            }
        }

        /// <summary>
        /// Named for the processor but backed by m_bIsSupportProcess; the name passed to
        /// OnPropertyChanged below matches this property, not the field.
        /// </summary>
        public bool IsSupportProcessorProperty
        {
            get { return m_bIsSupportProcess; }
            set
            {
                if (!m_bIsSupportProcess.Equals(value))
                {
                    m_bIsSupportProcess = value;
                    OnPropertyChanged("IsSupportProcessorProperty");
                }
            }
        }

        public string ProcessorProperty
        {
            get { return m_strProcessor; }
            set
            {
                if (!m_strProcessor.Equals(value))
                {
                    m_strProcessor = value;
                    OnPropertyChanged("ProcessorProperty");
                }
            }
        }

        public bool IsSupportOperatingSystemProperty
        {
            get { return m_bIsSupportOperatingSystem; }
            set
            {
                if (!m_bIsSupportOperatingSystem.Equals(value))
                {
                    m_bIsSupportOperatingSystem = value;
                    OnPropertyChanged("IsSupportOperatingSystemProperty");
                }
            }
        }

        public string OperatingSystemProperty
        {
            get { return m_strOperatingSystem; }
            set
            {
                if (!m_strOperatingSystem.Equals(value))
                {
                    m_strOperatingSystem = value;
                    OnPropertyChanged("OperatingSystemProperty");
                }
            }
        }

        public bool IsSupportAmtPresentProperty
        {
            get { return m_bIsSupportAmtPresent; }
            set
            {
                if (!m_bIsSupportAmtPresent.Equals(value))
                {
                    m_bIsSupportAmtPresent = value;
                    OnPropertyChanged("IsSupportAmtPresentProperty");
                }
            }
        }

        public string AmtPresentProperty
        {
            get { return m_strAmtPresent; }
            set
            {
                if (!m_strAmtPresent.Equals(value))
                {
                    m_strAmtPresent = value;
                    OnPropertyChanged("AmtPresentProperty");
                }
            }
        }


        public bool IsSupportMemoryProperty
        {
            get { return m_bIsSupportMemory; }
            set
            {
                if (!m_bIsSupportMemory.Equals(value))
                {
                    m_bIsSupportMemory = value;
                    OnPropertyChanged("IsSupportMemoryProperty");
                }
            }
        }

        public string MemoryProperty
        {
            get { return m_strMemory; }
            set
            {
                if (!m_strMemory.Equals(value))
                {
                    m_strMemory = value;
                    OnPropertyChanged("MemoryProperty");
                }
            }
        }

        public bool IsSupportHDProperty
        {
            get { return m_bIsSupportHD; }
            set
            {
                if (!m_bIsSupportHD.Equals(value))
                {
                    m_bIsSupportHD = value;
                    OnPropertyChanged("IsSupportHDProperty");
                }
            }
        }

        
        /// <summary>
        /// This is property for Hard Disk.
        /// </summary>
        public string MediaMaxSizeProperty
        {
            get { return m_strMediaMaxSize; }
            set
            {
                if (!m_strMediaMaxSize.Equals(value))
                {
                    m_strMediaMaxSize = value;
                    OnPropertyChanged("MediaMaxSizeProperty");
                }
            }
        }

        public bool IsSupportBatteryProperty
        {
            get { return m_bIsSupportBattery; }
            set
            {
                if (!m_bIsSupportBattery.Equals(value))
                {
                    m_bIsSupportBattery = value;
                    OnPropertyChanged("IsSupportBatteryProperty");
                }
            }
        }

        public string BatteryInfoProperty
        {
            get { return m_strBatteryInfo; }
            set
            {
                if (!m_strBatteryInfo.Equals(value))
                {
                    m_strBatteryInfo = value;
                    OnPropertyChanged("BatteryInfoProperty");
                }
            }
        }

        /// <summary>
        /// As with the other pairs, the UUID flag and the UUID text notify separately, so listeners
        /// can see one change before the other.
        /// </summary>
        public bool IsSupportUUIDProperty
        {
            get { return m_bIsSupportUUID; }
            set
            {
                if (!m_bIsSupportUUID.Equals(value))
                {
                    m_bIsSupportUUID = value;
                    OnPropertyChanged("IsSupportUUIDProperty");
                }
            }
        }

        public string UUIDProperty
        {
            get { return m_strUUID; }
            set
            {
                if (!m_strUUID.Equals(value))
                {
                    m_strUUID = value;
                    OnPropertyChanged("UUIDProperty");
                }
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SystemAssetDataSource()
        {
            // Strings start empty rather than null because every string setter calls Equals on the
            // stored value before replacing it.
            m_strNotAvailableText = string.Empty;

            // Computer system should be supported for all platform.
            m_bIsSupportComputerSystem = true;
            m_strComputerSystem = string.Empty;

            // The processor starts supported, like the computer system above.
            m_bIsSupportProcess = true;
            m_strProcessor = string.Empty;

            // The five items from operating system to battery start unsupported, and they stay
            // that way until a caller sets their flags.
            m_bIsSupportOperatingSystem = false;
            m_strOperatingSystem = string.Empty;
            m_bIsSupportAmtPresent = false;
            m_strAmtPresent = string.Empty;

            m_bIsSupportMemory = false;
            m_strMemory = string.Empty;

            m_bIsSupportHD = false;
            m_strMediaMaxSize = string.Empty;

            m_bIsSupportBattery = false;
            m_strBatteryInfo = string.Empty;
            

            // UUID is the third item that starts supported, alongside the computer system and the
            // processor.
            m_bIsSupportUUID = true;
            m_strUUID = string.Empty;
        }
    }
}
