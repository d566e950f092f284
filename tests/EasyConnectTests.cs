/*
 * Exercises EasyConnect's AdmVM, DriveVM, RegMethod and ConnectionCollection the way the UI would
 * call them, against the NasStub process that StubFixture starts on fixed ports. Connections
 * resolve the Cloud ID "stubnas" to the loopback address, and logins use the admin account. Some
 * tests set NAS state directly through a separate CgiCtrl, such as SFTP on or off or the Orbweb
 * device's power, and then read it back through the view model. The SFTP and registry tests undo
 * their changes in finally blocks, because one fixture, with one NAS folder and state, serves
 * every test in the class.
 */
using System;
using System.IO;
using System.Linq;
using EasyConnect.Kernel;
using EasyConnect.RegOperation;
using EasyConnect.ViewModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// EasyConnect's view models and registry as MainWindow and the wizard pages call them, against the stand-in
    /// (the NAS "stubnas", account admin/admin1234). Nothing here touches WPF.
    /// </summary>
    [Collection("stub")]
    public class EasyConnectTests : IClassFixture<StubFixture>
    {
        /// <summary>
        /// Gives tests the NAS root folder, so they can create share folders on disk before listing
        /// them.
        /// </summary>
        private readonly StubFixture _fixture;

        /// <summary>
        /// xunit passes in the single StubFixture created for this class.
        /// </summary>
        public EasyConnectTests(StubFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The defaults match the NAS and account that the stub serves. Passing another Cloud ID or
        /// password gives a view model whose connect or login is expected to fail.
        /// </summary>
        private static AdmVM NewAdm(string cloudID = "stubnas", string password = "admin1234")
        {
            return new AdmVM { CloudID = cloudID, Username = "admin", Password = password };
        }

        [Fact]
        public void StartConnect_finds_the_NAS_by_Cloud_ID_and_an_unknown_Cloud_ID_breaks_the_connection()
        {
            var adm = NewAdm();
            var drive = new DriveVM();
            // The drive is attached before connecting, so the test can check that StartConnect
            // pushes the resolved address and the connected flag onto it.
            adm.AddDrive(drive);
            ConnectionVM broken = null;
            // Records which connection raised OnConnectionBreak. It must still be null after a
            // successful connect.
            adm.OnConnectionBreak += (sender, e) => broken = sender;

            Assert.True(adm.StartConnect());
            Assert.Equal(ConnectionVM.ConnStatus.Connected, adm.Status);
            // The Cloud ID resolves to the loopback address the stub reports, and the same address
            // is copied to the attached drive.
            Assert.Equal("127.0.0.1", adm.ADMAddress);
            Assert.Equal("127.0.0.1", drive.Address);
            Assert.True(drive.IsADMConnected);
            Assert.Null(broken);
            // StopConnect clears the drive's connected flag again.
            adm.StopConnect();
            Assert.False(drive.IsADMConnected);

            // broken is still null here, as asserted above, so the check below shows that this
            // failed start is what set it.
            var unknown = NewAdm("no-such-nas");
            unknown.OnConnectionBreak += (sender, e) => broken = sender;
            Assert.False(unknown.StartConnect());
            Assert.Equal(ConnectionVM.ConnStatus.Disconnected, unknown.Status);
            Assert.Same(unknown, broken);
            // A single failed start counts as exactly one break.
            Assert.Equal(1, unknown.ConnectionBreakCount);
        }

        [Fact]
        public void LoginADM_refuses_a_wrong_password()
        {
            var adm = NewAdm();
            // After a refusal, the same view model can still log in with the right password.
            Assert.False(adm.LoginADM("admin", "wrong"));
            Assert.True(adm.LoginADM("admin", "admin1234"));
            adm.LogoutADM();
        }

        [Fact]
        public void CheckSFTP_reads_the_service_on_and_off_with_its_port()
        {
            var adm = NewAdm();
            // CheckSFTP runs on the view model's own session. The separate CgiCtrl only changes
            // the service setting on the NAS.
            Assert.True(adm.LoginADM(adm.Username, adm.Password));
            var nas = new CgiCtrl();
            Assert.Equal(0, nas.Login(StubFixture.Site, "admin", "admin1234"));
            int port = 0;
            try
            {
                // With the service disabled, CheckSFTP still returns the configured port, 2200,
                // through the ref parameter.
                Assert.Equal(0, nas.SetSFTP(false, 2200));
                Assert.Equal(AdmVM.SFtpStatus.Disabled, adm.CheckSFTP(ref port));
                Assert.Equal(2200, port);

                Assert.Equal(0, nas.SetSFTP(true, 22));
                Assert.Equal(AdmVM.SFtpStatus.OK, adm.CheckSFTP(ref port));
                Assert.Equal(22, port);
            }
            finally
            {
                // Puts SFTP back on at port 22 even when an assertion fails, so later tests in
                // this class see that state.
                nas.SetSFTP(true, 22);
            }

            adm.LogoutADM();
            // With no session, CheckSFTP reports Error rather than Disabled.
            Assert.Equal(AdmVM.SFtpStatus.Error, adm.CheckSFTP(ref port));
        }

        [Fact]
        public void GetFolderList_gives_the_share_folders_then_the_folders_of_one()
        {
            // A folder and a plain file are placed in the share, and the listing below must
            // contain only the folder.
            Directory.CreateDirectory(Path.Combine(_fixture.Root, "EcShare", "Docs"));
            File.WriteAllText(Path.Combine(_fixture.Root, "EcShare", "note.txt"), "not a folder");
            var adm = NewAdm();
            Assert.True(adm.LoginADM(adm.Username, adm.Password));

            // An empty path lists the shares themselves, each with a leading slash.
            Assert.Contains(adm.GetFolderList(""), f => f.Path == "/EcShare");
            Assert.Equal(new[] { "/EcShare/Docs" }, adm.GetFolderList("/EcShare").Select(f => f.Path));
            // An unknown share gives an empty list, not an exception.
            Assert.Empty(adm.GetFolderList("/NoSuchShare"));
            adm.LogoutADM();
        }

        [Fact]
        public void WakeupWowDevice_powers_the_NAS_on_through_its_Orbweb_account()
        {
            // Before StartConnect, WakeupWowDevice returns false.
            Assert.False(NewAdm().WakeupWowDevice());
            var cgi = new CgiCtrl();
            var info = new WowInfo();
            // Checks through Orbweb directly that the device starts powered off, so the later
            // PowerOn can only come from the view model's call.
            Assert.Equal(0, cgi.LoginWowOrbweb("nasowner", "orbweb1234", ref info));
            Assert.Equal(0, cgi.GetWowDevices(ref info));
            Assert.Equal(WowDeviceState.PowerOff, info.DeviceList.Single(d => d.PK == "STUBNAS-0001").DeviceState);

            var adm = NewAdm();
            Assert.True(adm.StartConnect());
            Assert.True(adm.WakeupWowDevice());
            // A successful wake also sets WowNeedReTryConnect.
            Assert.True(adm.WowNeedReTryConnect);
            adm.StopConnect();

            // A fresh WowInfo and a new Orbweb login read the device list again instead of reusing
            // the earlier one.
            info = new WowInfo();
            Assert.Equal(0, cgi.LoginWowOrbweb("nasowner", "orbweb1234", ref info));
            Assert.Equal(0, cgi.GetWowDevices(ref info));
            Assert.Equal(WowDeviceState.PowerOn, info.DeviceList.Single(d => d.PK == "STUBNAS-0001").DeviceState);
        }

        [Fact]
        public void RegMethod_saves_loads_and_removes_a_connection_with_its_drive()
        {
            // A unique Cloud ID makes the saved entry this test's own, so it can be picked out of
            // the other saved connections and removed.
            var adm = NewAdm("reg-" + Guid.NewGuid().ToString("N"));
            // Because the connection remembers its password, the password comes back on load. The
            // drive does not remember its own, so its password loads as an empty string.
            adm.IsRememberPW = true;
            var drive = new DriveVM
            {
                Address = "127.0.0.1", Username = "admin", Password = "admin1234", RemotePort = 22, DriveLetter = 'S',
                DriveRootFolder = "/EcShare", DriveName = "EcShare (stubnas)", IsRememberPW = false, IsAutoMount = true
            };
            adm.AddDrive(drive);
            try
            {
                RegMethod.SaveAdmConnection(adm);
                var loaded = RegMethod.LoadConections().OfType<AdmVM>().Single(a => a.TitleName == adm.TitleName);
                Assert.Equal("admin1234", loaded.Password);
                var loadedDrive = loaded.GetDriveList().Single();
                // Compares the loaded drive field by field in one array. IsOpenWhenFinished was
                // never set, so it loads as false.
                Assert.Equal(new object[] { "127.0.0.1", 22, 'S', "/EcShare", "EcShare (stubnas)", true, false, "" },
                             new object[] { loadedDrive.Address, loadedDrive.RemotePort, loadedDrive.DriveLetter, loadedDrive.DriveRootFolder,
                                            loadedDrive.DriveName, loadedDrive.IsAutoMount, loadedDrive.IsOpenWhenFinished, loadedDrive.Password });

                // A renamed drive is kept under its new name only.
                drive.DriveName = "Renamed";
                // Saving again after the rename must leave a single drive entry, under the new
                // name.
                RegMethod.SaveDriveConnection(adm, drive);
                Assert.Equal("Renamed", RegMethod.LoadConections().OfType<AdmVM>().Single(a => a.TitleName == adm.TitleName)
                                                  .GetDriveList().Single().DriveName);

                adm.RemoveDrive(drive);
                // RemoveDrive changes only the view model, while RemoveDriveConnection deletes the
                // saved entry stored under the drive's title.
                RegMethod.RemoveDriveConnection(adm, drive.TitleName);
                Assert.Empty(RegMethod.LoadConections().OfType<AdmVM>().Single(a => a.TitleName == adm.TitleName).GetDriveList());
            }
            finally
            {
                // Deletes the whole saved connection even if an assertion failed, so no test entry
                // stays in the registry.
                RegMethod.RemoveAdmConnection(adm.TitleName);
            }
            Assert.DoesNotContain(RegMethod.LoadConections(), c => c.TitleName == adm.TitleName);
        }

        [Fact]
        public void ConnectionCollection_offers_free_drive_letters_and_an_unused_drive_name()
        {
            var connections = new ConnectionCollection();
            string changed = null;
            // Captures the key of the last command the collection sends, so the test can check
            // that Add raises the collection-changed command.
            connections.CommandAction = (key, obj) => { changed = key; return true; };
            connections.Add(new DriveVM { DriveLetter = 'E', DriveName = "Drive 1" });
            Assert.Equal("CmdKey_CollectionChanged", changed);

            // Letters come in the form "F:", and the letter already used by a drive is left out.
            var letters = connections.GetAvailableDrives();
            Assert.DoesNotContain("E:", letters);
            Assert.Contains("F:", letters);
            // With "Drive 1" taken, the next unused serial name is "Drive 2".
            Assert.Equal("Drive 2", connections.GetDriveSerialNumberName());
        }
    }
}
