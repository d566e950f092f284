using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using LiveUpdate;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LiveUpdate's DownloadVM against the stand-in's update server, in the order MainWindow uses it.
    /// </summary>
    [Collection("stub")]
    public class LiveUpdateTests : IClassFixture<StubFixture>, IDisposable
    {
        /// <summary>
        /// Names both the release folder on the server and the app that DownloadVM asks about.
        /// </summary>
        private const string AppName = "EZ Connect";
        private readonly string _root;
        private readonly string _folder;
        private readonly string _serverPatch;
        /// <summary>
        /// A unique temp file per test keeps downloads apart, and Dispose deletes it.
        /// </summary>
        private readonly string _patch = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
        private readonly byte[] _patchBytes = new byte[300000];
        /// <summary>
        /// One sentence repeated 120 times, so the notes run to several KB.
        /// </summary>
        private static readonly string Notes = string.Concat(System.Linq.Enumerable.Repeat("修正系統匣選單與磁碟對應的問題。", 120));

        public LiveUpdateTests(StubFixture fixture)
        {
            // The update server setting DownloadVM reads, pointed at the stand-in (https, port 443).
            Set_Update_Server("update.example/liveupdate");
            _root = fixture.Root;
            _folder = Path.Combine(_root, "liveupdate");
            // Release layout under the NAS root: liveupdate, then the app name, then the version,
            // holding the notes and the installer.
            string release = Path.Combine(_folder, AppName, "1.10.2.0");
            Directory.CreateDirectory(release);
            // Some KB of notes in Chinese: reading the answer, a read then stops short of the buffer before the end.
            File.WriteAllLines(Path.Combine(release, "release_note.txt"), new[] { "Faster drive mapping", Notes });
            // The fixed seed 4 gives the same patch bytes on every run, and they are compared byte
            // for byte after the download.
            new Random(4).NextBytes(_patchBytes);
            _serverPatch = Path.Combine(release, "EZConnect_Setup.exe");
            File.WriteAllBytes(_serverPatch, _patchBytes);
        }

        public void Dispose()
        {
            // Deletes the whole liveupdate folder, so the next test's constructor writes the
            // release afresh.
            Directory.Delete(_folder, true);
            File.Delete(_patch);
        }

        [Fact]
        public async Task Update_check_gives_the_newest_release_and_its_patch_downloads_with_progress()
        {
            DownloadVM vm = new DownloadVM { AppName = AppName };
            Assert.Equal(DownloadVMResult.Success, await Update_Info(vm));
            Assert.Equal("1.10.2.0", vm.NewestVer);
            // Each line of the notes comes back followed by \n, including the last.
            Assert.Equal("Faster drive mapping\n" + Notes + "\n", vm.NewestNote);

            var progress = new ConcurrentQueue<double>();
            // Records Progress on any property change. A value above zero shows that progress was
            // reported during the download.
            vm.PropertyChanged += (s, e) => progress.Enqueue(vm.Progress);
            Assert.Equal(DownloadVMResult.Success, await Download_Patch(vm));
            Assert.Contains(progress, p => p > 0);
            Assert.Equal(_patchBytes, File.ReadAllBytes(_patch));
        }

        [Fact]
        public async Task Missing_patch_completes_as_Fail()
        {
            // With no installer on the server, the download must end as Fail.
            File.Delete(_serverPatch);
            DownloadVM vm = new DownloadVM { AppName = AppName };
            // Setting NewestLink by hand skips the update check. The space in the app name is
            // escaped as %20.
            vm.NewestLink = StubFixture.Site + "/liveupdate/EZ%20Connect/1.10.2.0/EZConnect_Setup.exe";
            Assert.Equal(DownloadVMResult.Fail, await Download_Patch(vm));
        }

        [Fact]
        public async Task Update_info_that_is_no_JSON_completes_as_Fail()
        {
            // The setting pointed at a file of the NAS's that holds no update info.
            File.WriteAllText(Path.Combine(_root, "update_app_win.json"), "not JSON");
            // Points the setting at a place where update_app_win.json holds plain text, so reading
            // the update info fails.
            Set_Update_Server("update.example/files");
            Assert.Equal(DownloadVMResult.Fail, await Update_Info(new DownloadVM { AppName = AppName }));
        }

        private static void Set_Update_Server(string server)
        {
            // CreateSubKey opens the key under HKEY_CURRENT_USER and creates it if missing.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DownloadVM.REG_KEY_PATH))
            {
                key.SetValue("RD_LiveUpdate_Server", server);
            }
        }

        private static async Task<DownloadVMResult> Update_Info(DownloadVM vm)
        {
            // RunContinuationsAsynchronously keeps the awaiting test off the thread that raises
            // the event. TrySetResult keeps only the first result if the event fires again.
            var info = new TaskCompletionSource<DownloadVMResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            vm.Event_Download_Info_Completed += (s, e) => info.TrySetResult(e.Result);
            vm.DownloadUpdateInfo();
            return await Completion(info.Task);
        }

        private async Task<DownloadVMResult> Download_Patch(DownloadVM vm)
        {
            var done = new TaskCompletionSource<DownloadVMResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            vm.Event_Download_Patch_Completed += (s, e) => done.TrySetResult(e.Result);
            vm.DownloadUpdatePatch(_patch);
            return await Completion(done.Task);
        }

        // BackgroundWorker and WebClient report through xunit's synchronization context, not a WPF dispatcher:
        // await their completion rather than block a thread on it.
        private static async Task<DownloadVMResult> Completion(Task<DownloadVMResult> completed)
        {
            // WhenAny returns whichever task finishes first. If the 20-second delay wins,
            // Assert.Same fails instead of the test hanging, and otherwise Result is already
            // complete and does not block.
            Assert.Same(completed, await Task.WhenAny(completed, Task.Delay(20000)));
            return completed.Result;
        }
    }
}
