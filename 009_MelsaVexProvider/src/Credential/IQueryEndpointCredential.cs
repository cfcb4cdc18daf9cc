namespace MelsaVex.Provider.Credential
{
    /// <summary>
    /// Interface of query endpoint credential
    /// </summary>
    public interface IQueryEndpointCredential
    {
        /// <summary>
        /// Keyed by host name, matching the HostName context key.
        /// </summary>
        EndpointCredentialData GetEndpointCredential(string hostName);
    }
}
