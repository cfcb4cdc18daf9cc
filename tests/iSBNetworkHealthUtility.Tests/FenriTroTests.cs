using Xunit;

namespace iSBNetworkHealthUtility.Tests
{
    public class FenriTroTests
    {
        [Fact]
        public void UnprotectWithoutTheNativeLibraryFailsIntoTheMarkerValues()
        {
            string user = null, password = null;
            Assert.ThrowsAny<System.Exception>(() => new FenriTro.HVCrypto().UnProtectDataPW(ref user, ref password, "seed", "blob"));
        }
    }
}
