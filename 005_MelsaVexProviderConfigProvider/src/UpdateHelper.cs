/*
 * Decides whether a newer release exists for the installed product. CheckUpdate first reads the
 * installed version from the local machine registry through GetVersion, then downloads an XML
 * update list through GetUpdateInfo. It looks for the Update element whose first child version
 * equals the installed one and compares it with that element's second child. It fills the private
 * fields that the read-only properties expose, so those properties only carry values after
 * CheckUpdate has run. Every failure is logged and turned into a null or false result rather than
 * thrown.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

using MelsaVex.Helper.Logger;
using MelsaVex.Helper.RegistryHelper;
using MelsaVex.Helper.Constant;

namespace MelsaVex.Provider.ConfigProvider
{
    /// <summary>
    /// UpdateHelper. 
    /// </summary>

    public class UpdateHelper
    {
        /// <summary>
        /// Gets the value of the variable m_updateURL.
        /// </summary>
        public String updateURL
        {
            // Holds the Url attribute of the last Update element CheckUpdate visited, which need
            // not be the matching one; it is null before CheckUpdate runs.
            get { return m_updateURL; }
        }

        /// <summary>
        /// Gets the value of the variable m_newVersion.
        /// </summary>
        public String newVersion
        {
            // Set only when an Update element matched the installed version and had a second
            // child, so it can still be null after CheckUpdate.
            get { return m_newVersion; }
        }

        public UpdateHelper()
        {          
        }
        /// <summary>
        /// Gets the value of the variable m_type.
        /// </summary>
        public string type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Returns null both when the key or value is absent and when reading or parsing fails, and
        /// CheckUpdate treats null as "not installed".
        /// </summary>
        private Version GetVersion()
        {
            Version version = null;
            try
            {
                // Get the Version from registry.
                ISBNHURegistryKey registryKey = ISBNHURegistry.LocalMachine.OpenSubKey(RegistrySettingCatalog.SettingRoot);
                if (registryKey != null)
                {
                    // Get the Version value from registry.
                    string version_text = (string)registryKey.GetValue("Version");
                    if (!String.IsNullOrEmpty(version_text))
                    {
                        // Text that is not a valid version makes this constructor throw, which the
                        // catch below turns into a null result.
                        version = new Version(version_text);
                    }
                    registryKey.Close();
                }
            }
            catch (Exception de)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AutoUpdateProvider:GetVersion failed", "{0}", de.Message);
            }
            return version;
        }

        private string GetUpdateInfo()
        {
            string responseXML = null;

            try
            {
                // A non-empty XmlUrl value replaces the default URL in the field, and the
                // replacement stays for later calls even if the value is removed afterwards.
                ISBNHURegistryKey registryKey = ISBNHURegistry.LocalMachine.OpenSubKey(RegistrySettingCatalog.SettingRoot);
                if (registryKey != null)
                {
                    // Get the Xml URL value from registry.
                    string url = (string)registryKey.GetValue("XmlUrl");
                    if (!String.IsNullOrEmpty(url))
                    {
                        m_updateXmlURL = url;
                    }
                    registryKey.Close();
                }

                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(m_updateXmlURL);

                // Sets the Timeout property to 15 seconds.
                myHttpWebRequest.Timeout = 15000;

                // Uses the default credentials of the current user.
                myHttpWebRequest.Credentials = CredentialCache.DefaultCredentials;

                // Sends the HttpWebRequest and waits for a response.
                HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                // Any status other than OK leaves the result null, and a network failure or
                // timeout throws into the catch, which also yields null.
                if (myHttpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    Stream receiveStream = myHttpWebResponse.GetResponseStream();
                    StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);
                    responseXML = readStream.ReadToEnd();
                    readStream.Close();
                }
                myHttpWebResponse.Close();
            }
            catch (Exception de)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AutoUpdateProvider:GetUpdateInfo failed", "{0}", de.Message);
            }
            return responseXML;
        }

        public bool CheckUpdate()
        {
            bool is_update = false;

            try
            {
                // Get version from registry, if registryversion is null, HU not install.
                Version registryVersion = GetVersion();
                if (registryVersion == null)
                {
                    return false;
                }               
  
                // Get the content of the Update.xml.
                string updateInfo = GetUpdateInfo();

                XmlDocument doc = new XmlDocument();
                // With no resolver, DTDs and external entities in the downloaded XML are not
                // fetched.
                doc.XmlResolver = null;
                // A null or unparsable response makes LoadXml throw, so CheckUpdate logs the error
                // and returns false.
                doc.LoadXml(updateInfo);

                // Parse the XML and compare the Version with the updateVersion.               
                XmlNodeList components = doc.GetElementsByTagName("Update");
                int count = components.Count;
                // Elements are checked in document order, and the loop stops at the first element
                // that matches the installed version.
                for (int i = 0; i < count; i++)
                {
                    XmlNode node = components.Item(i);
                    // A missing Name, Url or Type attribute causes a NullReferenceException, which
                    // the outer catch handles.
                    m_updateName = node.Attributes.GetNamedItem("Name").InnerText;
                    m_updateURL = node.Attributes.GetNamedItem("Url").InnerText;
                    m_type = node.Attributes.GetNamedItem("Type").InnerText;
                    XmlNode firstChild = node.FirstChild;
                    // An element with no children ends the whole search, not just this element.
                    if (firstChild == null)
                        break;
                    string firstName = firstChild.Name;
                    m_originalVersion = firstChild.InnerText;
                    Version originalVersion = new Version(m_originalVersion);
                    if (originalVersion == registryVersion)
                    {
                        XmlNode secondChild = firstChild.NextSibling;
                        if (secondChild == null)
                            break;
                        string secondName = secondChild.Name;
                        m_newVersion = secondChild.InnerText;
                        Version newVersion = new Version(m_newVersion);
                        Version ORIGINAL_VERSION = new Version(m_originalVersion);
                        // If the second version is equal or older, the search ends with false and
                        // later elements are never checked.
                        if (newVersion > ORIGINAL_VERSION)
                        {
                            is_update = true;
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AutoUpdate", "CheckUpdate : New Update available {0}", newVersion.ToString());                            
                            break;
                        }
                        else
                        {
                            is_update = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception de)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AutoUpdateProvider:CheckUpdate failed", "{0}", de.Message);
            }
            return is_update;
        }        

        // Private Variables
        private string m_updateXmlURL = "https://updates.example/support/Update.xml";
        private string m_originalVersion;
        private string m_updateName;
        private string m_newVersion;
        private string m_updateURL;
        private string m_type;
    }
}
