/*
 * Plain holder for one endpoint's host name, two sets of login details and a certificate file
 * path; every field defaults to empty.
 */
namespace MelsaVex.Provider.Credential
{
    public class EndpointCredentialData
    {
        public string hostName = "";
        public string userName = "";
        public string userPassword = "";
        public string amtUserName = "";
        public string amtUserPassword = "";
        public string amtCertFile = "";
    }
    
}
