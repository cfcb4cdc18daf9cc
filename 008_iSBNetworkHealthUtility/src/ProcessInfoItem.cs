/*
 * Wraps one monitored process for data binding, holding a GUID, a friendly name, an image name and
 * selected, available and highlighted flags. An instance is built either as a copy of another
 * ProcessInfoItem or from a MonitoredProcessInfo object. Each setter raises PropertyChanged only
 * when the new value differs from the stored one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Represents a monitored process item used for data binding
    /// </summary>
    public class ProcessInfoItem : INotifyPropertyChanged
    {
		/// <summary>
		/// Protected rather than private, so derived types can read and write these fields
		/// directly, bypassing the change notification.
		/// </summary>
		protected string m_strGUID;
		protected string m_strFriendlyName;
		protected string m_strImageName;
		protected bool m_bIsSelected;
		protected bool m_bIsAvailable;
		/// <summary>
		/// Only the copy constructor sets this flag; an item built from MonitoredProcessInfo starts
		/// with it false.
		/// </summary>
		protected bool m_bIsHighlighted;

		public event PropertyChangedEventHandler PropertyChanged;	//fired when value of property changes; to be used for data binding


		#region Member Properties

		public string GUIDProperty
		{
			get { return m_strGUID; }
			set
			{
				// The string Equals here needs a non-null field. Whether it is non-null depends on
				// the source the constructor copied from.
				if (!m_strGUID.Equals(value))
				{
					m_strGUID = value;
					OnPropertyChanged("GUIDProperty");
				}
			}
		}

		public string FriendlyNameProperty
		{
			get { return m_strFriendlyName; }
			set
			{
				if (!m_strFriendlyName.Equals(value))
				{
					m_strFriendlyName = value;
					OnPropertyChanged("FriendlyNameProperty");
				}
			}
		}

		public string ImageNameProperty
		{
			get { return m_strImageName; }
			set
			{
				if (!m_strImageName.Equals(value))
				{
					m_strImageName = value;
					OnPropertyChanged("ImageNameProperty");
				}
			}
		}

		public bool IsSelectedProperty
		{
			get { return m_bIsSelected; }
			set
			{
				if (!m_bIsSelected.Equals(value))
				{
					m_bIsSelected = value;
					OnPropertyChanged("IsSelectedProperty");
				}
			}
		}

		public bool IsAvailableProperty
		{
			get { return m_bIsAvailable; }
			set
			{
				if (!m_bIsAvailable.Equals(value))
				{
					m_bIsAvailable = value;
					OnPropertyChanged("IsAvailableProperty");
				}
			}
		}

		public bool IsHighlightedProperty
		{
			get { return m_bIsHighlighted; }
			set
			{
				if (!m_bIsHighlighted.Equals(value))
				{
					m_bIsHighlighted = value;
					OnPropertyChanged("IsHighlightedProperty");
				}
			}
		}
		#endregion //Member Properties

		#region Constructor
		/// <summary>
		/// Copy constructor to create a ProcessInfoItem using another instance
		/// </summary>
		public ProcessInfoItem(ProcessInfoItem processInfo)
		{
			// Copies the field values one by one. Strings are immutable, so sharing references
			// with the source is harmless. Event subscribers are not copied, so the new item
			// starts with no PropertyChanged handlers.
			m_strGUID = processInfo.m_strGUID;
			m_strFriendlyName = processInfo.m_strFriendlyName;
			m_strImageName = processInfo.m_strImageName;
			m_bIsSelected = processInfo.m_bIsSelected;
			m_bIsAvailable = processInfo.m_bIsAvailable;
			m_bIsHighlighted = processInfo.m_bIsHighlighted;
		}

		/// <summary>
		/// Default constructor to create a ProcessInfoItem using info from a monitored process
		/// </summary>
		public ProcessInfoItem(MelsaVex.Helper.DataObject.MonitoredProcessInfo processInfo)
		{
			// Maps the source object's fields onto this item. The highlighted flag has no
			// counterpart here, so it keeps its default false.
			m_strGUID = processInfo.strGUID;
			m_strFriendlyName = processInfo.strFriendlyName;
			m_strImageName = processInfo.strImageName;
			m_bIsSelected = processInfo.bIsSelected;
			m_bIsAvailable = processInfo.bIsAvailable;
		}
		#endregion //Constructor

		#region INotifyPropertyChanged Members
		/// <summary>
		/// Calls all handlers that subscribe to "PropertyChanged" event
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion //INotifyPropertyChanged Members
    }
}
