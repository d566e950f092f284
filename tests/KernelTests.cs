/*
 * Calls CgiCtrl directly against NasStub for the Cloud-ID lookup, sessions, SFTP settings, the
 * folder tree, the Orbweb account and wake-up, router port forwarding and the service list. It
 * also includes two pure JSON tests of the P2P register request and reply. Calls return 0 on
 * success and otherwise a CGIErrorCode value, which the tests compare as a long. LoggedIn opens a
 * fresh session for each test, so no test relies on another's login. State the tests write, such
 * as SFTP, forwarding or device power, lives in this class's own fixture folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseCGI;
using EasyConnect.Kernel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The EasyConnect kernel's calls against the stand-in: the NAS (account admin/admin1234), the Cloud-ID lookup
    /// (the NAS is "stubnas") and the Orbweb wake-up service.
    /// </summary>
    [Collection("stub")]
    public class KernelTests : IClassFixture<StubFixture>
    {
        /// <summary>
        /// Used to create share folders under the NAS root before they are listed.
        /// </summary>
        private readonly StubFixture _fixture;

        public KernelTests(StubFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Logs a new CgiCtrl in with the admin account and fails the test at once if Login does
        /// not return 0.
        /// </summary>
        private static CgiCtrl LoggedIn()
        {
            var cgi = new CgiCtrl();
            Assert.Equal(0, cgi.Login(StubFixture.Site, "admin", "admin1234"));
            return cgi;
        }

        [Fact]
        public void GetNasInformation_finds_the_NAS_by_its_Cloud_ID_and_fails_for_an_unknown_one()
        {
            var cgi = new CgiCtrl();
            var info = new OrbwebInfo();
            Assert.Equal(0, cgi.GetNasInformation("stubnas", ref info));
            Assert.Equal("127.0.0.1", info.LanIPList.Single().IP);
            Assert.Equal("255.0.0.0", info.LanIPList.Single().Mask);
            Assert.Equal(StubFixture.HttpPort, info.HttpPort);
            Assert.True(info.IsEZConnectEnabled);
            Assert.True(info.IsWanIPAccessable);
            Assert.Equal("127.0.0.1", info.P2PClientData.IP);

            var unknown = new OrbwebInfo();
            // An unknown Cloud ID returns UNDEFINED and leaves LanIPList empty rather than null.
            Assert.Equal((long)CGIErrorCode.UNDEFINED, cgi.GetNasInformation("no-such-nas", ref unknown));
            Assert.Empty(unknown.LanIPList);
        }

        [Fact]
        public void SetSFTP_changes_what_GetSFTP_reads_and_a_call_after_logout_times_out()
        {
            var cgi = LoggedIn();
            // Port 2222 is stored even while the service is disabled, and GetSFTP returns the port
            // as text.
            Assert.Equal(0, cgi.SetSFTP(false, 2222));
            var info = new SftpInfo();
            Assert.Equal(0, cgi.GetSFTP(ref info));
            Assert.False(info.IsEnable);
            Assert.Equal("2222", info.Port);

            Assert.Equal(0, cgi.SetSFTP(true, 22));
            Assert.Equal(0, cgi.GetSFTP(ref info));
            Assert.True(info.IsEnable);
            Assert.Equal("22", info.Port);

            // After Logout the session is gone, so the same read returns SESSION_TIMEOUT instead
            // of 0.
            Assert.Equal(0, cgi.Logout());
            Assert.Equal((long)CGIErrorCode.SESSION_TIMEOUT, cgi.GetSFTP(ref info));
        }

        [Fact]
        public void GetTreeList_lists_the_share_folders_then_the_folders_of_one()
        {
            // A subfolder and a plain file are created, and GetTreeList must return only the
            // folder.
            Directory.CreateDirectory(Path.Combine(_fixture.Root, "KernelShare", "Photos"));
            File.WriteAllText(Path.Combine(_fixture.Root, "KernelShare", "readme.txt"), "not a folder");
            var cgi = LoggedIn();
            var folders = new List<NasFileInfo>();

            // The same list is passed to both calls. The second call leaves only Photos in it, so
            // each call refills the list rather than appending to it.
            Assert.Equal(0, cgi.GetTreeList("", ref folders));
            var share = folders.Single(f => f.Name == "KernelShare");
            Assert.Equal("/KernelShare", share.Path);
            Assert.Equal(PathType.Folder, share.Type);

            Assert.Equal(0, cgi.GetTreeList(share.Path, ref folders));
            var only = Assert.Single(folders);
            Assert.Equal("Photos", only.Name);
            Assert.Equal("/KernelShare/Photos", only.Path);
        }

        [Fact]
        public void GetWowInfomation_reads_the_NAS_s_Orbweb_account()
        {
            var info = new WowInfo();
            // The NAS holds the Orbweb account it is linked to, including the user name and the
            // device ID.
            Assert.Equal(0, LoggedIn().GetWowInfomation(ref info));
            Assert.True(info.CanWOW);
            Assert.Equal("nasowner", info.Username);
            Assert.Equal("STUBNAS-0001", info.DeviceID);
        }

        [Fact]
        public void Orbweb_login_device_list_and_wake_up_power_the_NAS_on()
        {
            var cgi = LoggedIn();
            var info = new WowInfo();
            Assert.Equal(0, cgi.GetWowInfomation(ref info));
            // A wrong password gives HTTP_CLIENT_ERROR. The right one, read from the NAS's own
            // settings, fills Token.
            Assert.Equal((long)CGIErrorCode.HTTP_CLIENT_ERROR, cgi.LoginWowOrbweb(info.Username, "wrong", ref info));
            Assert.Equal(0, cgi.LoginWowOrbweb(info.Username, info.Password, ref info));
            Assert.False(string.IsNullOrEmpty(info.Token));

            // The login token is used to read the devices, where the NAS appears under its device
            // ID.
            Assert.Equal(0, cgi.GetWowDevices(ref info));
            Assert.Contains(info.DeviceList, d => d.PK == "STUBNAS-0001");

            Assert.Equal(0, cgi.WakeupWowDevice(info));
            // The list is read again after the wake-up, to see the device switched to PowerOn.
            Assert.Equal(0, cgi.GetWowDevices(ref info));
            Assert.Equal(WowDeviceState.PowerOn, info.DeviceList.Single(d => d.PK == "STUBNAS-0001").DeviceState);
        }

        [Fact]
        public void GetPortForwardList_expands_a_range_and_SetPortForwardingList_chooses_what_is_forwarded()
        {
            var cgi = LoggedIn();
            var ports = new List<EzRouterPortForwardInfo>();
            Assert.Equal(0, cgi.GetPortForwardList(ref ports));
            // ftp_passive is a range, and GetPortForwardList expands it into each port: 55536 to
            // 55539, four in all.
            var range = ports.Single(p => p.tag == "ftp_passive");
            Assert.Equal(new[] { 55536, 55537, 55538, 55539 }, range.ports);
            Assert.Equal(22, ports.Single(p => p.tag == "sftp").port);

            foreach (var p in ports)
            {
                // Marks only ftp_passive and sftp for forwarding (1) and every other entry 0, so
                // the re-read shows exactly what was saved.
                p.forward = p.tag == "ftp_passive" || p.tag == "sftp" ? 1 : 0;
            }
            Assert.Equal(0, cgi.SetPortForwardingList(ports));

            var after = new List<EzRouterPortForwardInfo>();
            Assert.Equal(0, cgi.GetPortForwardList(ref after));
            Assert.Equal(new[] { "ftp_passive", "sftp" }, after.Where(p => p.forward == 1).Select(p => p.tag).OrderBy(t => t));
            // Besides its expanded ports, the range keeps its text form, 55536-55539.
            Assert.Equal("55536-55539", after.Single(p => p.tag == "ftp_passive").portText);
        }

        [Fact]
        public void GetServiceStateList_reads_the_services_of_a_site_without_a_session()
        {
            // Turns SFTP on through a session first, so the session-free read below has a known
            // state.
            Assert.Equal(0, LoggedIn().SetSFTP(true, 22));
            var services = new List<P2PServiceInfo>();
            // A CgiCtrl that never logged in reads the service list when given the site address.
            Assert.Equal(0, new CgiCtrl().GetServiceStateList(ref services, StubFixture.Site));
            Assert.True(services.Single(s => s.Tag == "sftp").Enabled);
        }

        [Fact]
        public void ParseRegisterNasResult_expands_port_ranges_and_keeps_the_error_of_a_failure()
        {
            var cgi = new CgiCtrl();
            // The second port is a range from 9000 to 9002, so four ports come out: 8000, 9000,
            // 9001 and 9002. The expanded range ports keep its protocol, udp.
            var ok = cgi.ParseRegisterNasResult(
                "{\"success\":true,\"p2p_type\":2,\"mapped_ip\":\"10.0.0.9\",\"service_list\":[{\"tag\":\"adm\",\"desc\":\"ADM\",\"ports\":[" +
                "{\"index\":0,\"port\":8000,\"protocol\":\"tcp\"},{\"index\":1,\"range\":true,\"port\":9000,\"port_end\":9002,\"protocol\":\"udp\"}]}]}");
            Assert.True(ok.Successed);
            Assert.Equal(2, ok.P2PType);
            Assert.Equal("10.0.0.9", ok.MappedIP);
            var service = Assert.Single(ok.ServiceList);
            Assert.Equal(new[] { 8000, 9000, 9001, 9002 }, service.Ports.Select(p => p.Port));
            Assert.Equal("udp", service.Ports.Last().Protocol);

            // A failed reply is parsed without throwing and keeps error_code and error_msg.
            var failed = cgi.ParseRegisterNasResult("{\"success\":false,\"error_code\":61,\"error_msg\":\"not exist\"}");
            Assert.False(failed.Successed);
            Assert.Equal(61, failed.ErrorCode);
            Assert.Equal("not exist", failed.ErrorMsg);
        }

        [Fact]
        public void P2PClientInfo_GetJsonData_writes_the_register_request()
        {
            // GetJsonData puts the given action at the top and the client's fields under
            // p2p_client_infos, in the order ip, timestamp, auth.
            var client = new P2PClientInfo { IP = "10.0.0.9", TimeStamp = "1700000000", Auth = "abc" };
            Assert.Equal("{\"action\":\"register\",\"p2p_client_infos\":{\"ip\":\"10.0.0.9\",\"timestamp\":\"1700000000\",\"auth\":\"abc\"}}",
                client.GetJsonData("register"));
        }
    }
}
