/*
 * Serves an update list from a local HttpListener, points the update helper's registry settings at
 * it, and checks whether CheckUpdate reports a newer version for the installed 1.0.0.0. The list
 * holds two entries named HU. Only the one whose Version equals the installed version is expected
 * to be used, so its URL and type are what the helper reports.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MelsaVex.Helper.Constant;
using MelsaVex.Provider.ConfigProvider;
using Microsoft.Win32;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Providers
{
    public class UpdateHelperTests
    {
        const string UpdateXml = "<Updates>"
            + "<Update Name=\"HU\" Url=\"http://127.0.0.1/old.exe\" Type=\"Important\"><Version>0.9.0.0</Version><NewVersion>2.0.0.0</NewVersion></Update>"
            + "<Update Name=\"HU\" Url=\"http://127.0.0.1/hu.exe\" Type=\"Critical\"><Version>1.0.0.0</Version><NewVersion>{0}</NewVersion></Update>"
            + "</Updates>";

        [Theory]
        [InlineData("1.2.0.0", true)]
        [InlineData("1.0.0.0", false)]
        public void CheckUpdateFindsANewerVersionForTheInstalledOneInTheUpdateFile(string listed, bool expected)
        {
            // Binding a TcpListener to port 0 makes the system pick a free port; stopping it frees
            // that port for the HttpListener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // The task answers exactly one request, on any path, with the list containing the
            // version under test.
            Task.Run(() =>
            {
                var ctx = server.GetContext();
                // The {0} placeholder in the second entry gets the listed version, for example
                // 1.2.0.0.
                byte[] body = Encoding.UTF8.GetBytes(string.Format(UpdateXml, listed));
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            using (var key = Registry.LocalMachine.CreateSubKey(RegistrySettingCatalog.SettingRoot))
            {
                key.SetValue("Version", "1.0.0.0");
                key.SetValue("XmlUrl", "http://127.0.0.1:" + port + "/Update.xml");
            }

            var helper = new UpdateHelper();
            Assert.Equal(expected, helper.CheckUpdate());
            // Closed only after CheckUpdate returns, so the single request has already been
            // answered.
            server.Close();

            // The fields are filled in both rows, even when no newer version is reported.
            Assert.Equal(listed, helper.newVersion);
            Assert.Equal("http://127.0.0.1/hu.exe", helper.updateURL);
            Assert.Equal("Critical", helper.type);
        }
    }
}
