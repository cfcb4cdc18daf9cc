/*
 * Keeps endpoint credentials in a lock-guarded list, shared through an instance that GetManager
 * creates on first use. The constructor seeds one default entry. AddEndpointCredential merges new
 * values into that first entry instead of appending, so in practice one credential set is kept and
 * every lookup returns it.
 */
using System;
using System.Collections;

namespace MelsaVex.Provider.Credential
{
    public class EndpointCredentialManager : IQueryEndpointCredential
    {
        /// <summary>
        /// Static, so every instance, not only the shared one, waits on the same lock.
        /// </summary>
        static object lockThis = new object();
        ArrayList endpointList;
        internal static EndpointCredentialManager manager = null;
        string fileName = "ISBNHUEndpointCredential.dat";

        public EndpointCredentialManager()
        {
            endpointList = new ArrayList();
            Load();
        }

        void Load()
        {
            EndpointCredentialData data = new EndpointCredentialData();
            data.hostName = "Defaut-PC";
            data.userName = "Intel";
            data.userPassword = "<password>";
            data.amtCertFile = "";
            data.amtUserName = "";
            data.amtUserPassword = "";
            endpointList.Add(data);
        }


        /// <summary>
        /// The instance is created inside the lock, so concurrent first calls build only one
        /// instance.
        /// </summary>
        public static EndpointCredentialManager GetManager()
        {
            lock (lockThis)
            {
                if (manager == null)
                {
                    manager = new EndpointCredentialManager();
                }
            }
            return manager;
        }

        public void Save()
        {
        }

        /// <summary>
        /// Appends only when the list is empty. Otherwise each group of fields overwrites entry 0
        /// only when its name field is non-empty, so an empty name leaves the stored values
        /// unchanged.
        /// </summary>
        public void AddEndpointCredential(EndpointCredentialData endpointdata)
        {
            lock (lockThis)
            {
                if (endpointList.Count <= 0)
                {
                    endpointList.Add(endpointdata);
                    return;
                }

                EndpointCredentialData loaddata = endpointList[0] as EndpointCredentialData;

                if (endpointdata.hostName != string.Empty)
                {
                    loaddata.hostName = endpointdata.hostName;
                }

                if (endpointdata.userName != "")
                {
                    // User name and password are each cut to 128 characters; a 200-character name
                    // keeps its first 128.
                    loaddata.userName = endpointdata.userName.Length > 128 ? endpointdata.userName.Substring(0, 128) : endpointdata.userName;
                    loaddata.userPassword = endpointdata.userPassword.Length > 128 ? endpointdata.userPassword.Substring(0, 128) : endpointdata.userPassword;
                }

                if (endpointdata.amtUserName != "")
                {
                    // The second login and the certificate path are copied as given, even when the
                    // password or path is empty.
                    loaddata.amtUserName = endpointdata.amtUserName;
                    loaddata.amtUserPassword = endpointdata.amtUserPassword;
                    loaddata.amtCertFile = endpointdata.amtCertFile;
                }
            }
        }

        /// <summary>
        /// hostName is not used in the lookup: the first entry is returned, or null when the list
        /// is empty.
        /// </summary>
        public EndpointCredentialData GetEndpointCredential(string hostName)
        {
            EndpointCredentialData apc = null;
            lock (lockThis)
            {   
                if(endpointList.Count > 0)
                {
                     apc = endpointList[0] as EndpointCredentialData;
                }
            }
            return apc;
        }

        internal int GetCount()
        {
            return endpointList.Count;
        }

        /// <summary>
        /// An out-of-range index returns null rather than throwing.
        /// </summary>
        internal EndpointCredentialData GetEndpointCredentialAt(int index)
        {
            EndpointCredentialData data = null;
            lock (lockThis)
            {   if (index >= 0 && index < endpointList.Count)
                {
                    data = endpointList[index] as EndpointCredentialData;
                }
            }
            return data;
        }

        internal bool RemoveAt(int index)
        {
            bool Rt = false;
            lock (lockThis)
            {   if (index >= 0 && index < endpointList.Count)
                {
                    endpointList.RemoveAt(index);
                    Rt = true;
                }
            }
            return Rt;
        }
    }
}
