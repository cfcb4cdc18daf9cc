/*
 * Carries one volume encryption status, stored as text.
 */
namespace MelsaVex.Provider.QueryProvider.SystemHealthWMI
{
    public struct MicrosoftVolumeEncryption
    {
        public string HDEncryption; 
    }
}
