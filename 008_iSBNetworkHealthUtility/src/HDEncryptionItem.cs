/*
 * Defines an item that implements INotifyPropertyChanged so bindings can be told when a named
 * property changes. It declares no properties of its own.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace iSBNetworkHealthUtility
{
    public class HDEncryptionItem : INotifyPropertyChanged
    {

        public HDEncryptionItem(string strHDName, enumHDEncryptionState eHDEncrptionState)
        {
        }

        // NOTIFY
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a subscriber removed on another thread
            // after the null check cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
