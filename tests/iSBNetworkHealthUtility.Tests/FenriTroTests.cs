using System.IO;
using Xunit;

namespace iSBNetworkHealthUtility.Tests
{
    public class FenriTroTests
    {
        // The native protection library is not on this machine: the cached WMI credential is then
        // neither written nor read, and the tray program asks for it again.
        [Fact]
        public void WithoutTheNativeLibraryNoCredentialIsCachedOrRead()
        {
            string file = Path.Combine(Path.GetTempPath(), "fenritro-test-user");
            File.Delete(file);
            FenriTro.HVCrypto crypto = new FenriTro.HVCrypto();
            Assert.False(crypto.SaveProtectData("user", "secret", file));
            Assert.False(File.Exists(file));
            string user = null, password = null;
            Assert.False(crypto.GetProtectData(ref user, ref password, file));
        }
    }
}
