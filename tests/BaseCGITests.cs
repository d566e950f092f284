using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using BaseCGI;
using Xunit;

namespace Tests
{
    [Collection("stub")]
    public class BaseCGITests : IClassFixture<StubFixture>
    {
        /// <summary>
        /// act travels in the query string while account and password go in the body; the stub
        /// merges both into one set of fields.
        /// </summary>
        private const string LoginCgi = "/portal/apis/login.cgi?act=login";
        private readonly StubFixture _stub;

        public BaseCGITests(StubFixture stub)
        {
            _stub = stub;
        }

        private static string LocalFile(byte[] data)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        private static byte[] Data(int length)
        {
            var data = new byte[length];
            // Seeding with the length gives the same bytes on every run for a given size, so a
            // failure repeats.
            new Random(length).NextBytes(data);
            return data;
        }

        #region Log-in and log-out

        [Fact]
        public void Login_with_password_and_logout_ends_the_session()
        {
            var cgi = new BaseCGI.BaseCGI();
            Assert.Equal((long)CGIErrorCode.SUCCESS, cgi.Login(StubFixture.Site, "admin", "admin1234"));
            Assert.True(cgi.IsLogin);
            Assert.True(cgi.IsAdmin);
            Assert.Equal("NasStub", cgi.ServerName);
            Assert.Equal("admin", cgi.Username);
            Assert.NotEmpty(cgi.HostID);
            Assert.NotEmpty(cgi.Passport);

            Assert.Equal((long)CGIErrorCode.SUCCESS, cgi.Logout());
            Assert.False(cgi.IsLogin);
            // With the session already ended, a second Logout gives -1.
            Assert.Equal(-1, cgi.Logout());
        }

        [Fact]
        public void Login_with_a_wrong_password_fails()
        {
            var cgi = new BaseCGI.BaseCGI();
            Assert.Equal((long)CGIErrorCode.AUTHENTICATION_FAIL, cgi.Login(StubFixture.Site, "admin", "wrong"));
            Assert.False(cgi.IsLogin);
            Assert.Equal(-1, cgi.Logout());
        }

        [Fact]
        public void Login_with_two_step_code()
        {
            var cgi = new BaseCGI.BaseCGI();
            // Without a code the stub answers 5034, which arrives as NEED_VERIFY_CODE. A wrong
            // code gives 5001 (AUTHENTICATION_FAIL), and only 246810 passes.
            Assert.Equal((long)CGIErrorCode.NEED_VERIFY_CODE, cgi.Login(StubFixture.Site, "twostep", "twostep1234"));
            Assert.Equal((long)CGIErrorCode.AUTHENTICATION_FAIL, cgi.Login(StubFixture.Site, "twostep", "twostep1234", true, "111111"));
            Assert.Equal((long)CGIErrorCode.SUCCESS, cgi.Login(StubFixture.Site, "twostep", "twostep1234", true, "246810"));
            Assert.False(cgi.IsAdmin);
        }

        [Fact]
        public void LoginByPassport_takes_the_passport_of_a_login()
        {
            var first = new BaseCGI.BaseCGI();
            first.Login(StubFixture.Site, "admin", "admin1234");

            var cgi = new BaseCGI.BaseCGI();
            // The stub accepts only the passport it last issued to that account.
            Assert.Equal((long)CGIErrorCode.AUTHENTICATION_FAIL, cgi.LoginByPassport(StubFixture.Site, "admin", "not-issued"));
            Assert.Equal((long)CGIErrorCode.SUCCESS, cgi.LoginByPassport(StubFixture.Site, "admin", first.Passport));
            // A passport log-in opens a new session but keeps the same passport, because the stub
            // issues passports only on password log-ins.
            Assert.NotEqual(first.SID, cgi.SID);
            Assert.Equal(first.Passport, cgi.Passport);
        }

        [Fact]
        public void Login_follows_a_redirect_to_the_site_it_names()
        {
            var cgi = new BaseCGI.BaseCGI();
            Assert.Equal((long)CGIErrorCode.SUCCESS, cgi.Login("http://localhost:" + StubFixture.HttpPort, "admin", "admin1234"));
            Assert.Equal(StubFixture.Site, cgi.WebSite);
            string passport = cgi.Passport;

            cgi = new BaseCGI.BaseCGI();
            Assert.Equal((long)CGIErrorCode.SUCCESS, cgi.LoginByPassport("http://localhost:" + StubFixture.HttpPort, "admin", passport));
            Assert.Equal(StubFixture.Site, cgi.WebSite);
        }

        [Fact]
        public void Login_does_not_follow_a_redirect_to_its_own_site()
        {
            // A site that answers a log-in with a redirect to a page of its own (a relative location).
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18081/");
                listener.Start();
                Task.Run(() =>
                {
                    // Answers exactly two requests, one for each log-in call below, both with a
                    // relative Location.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        context.Response.StatusCode = 302;
                        context.Response.RedirectLocation = "/portal/index.html";
                        context.Response.Close();
                    }
                });

                var cgi = new BaseCGI.BaseCGI();
                // A relative redirect is not followed; it comes back as HTTP_CLIENT_ERROR and
                // leaves no session.
                Assert.Equal((long)CGIErrorCode.HTTP_CLIENT_ERROR, cgi.Login("http://127.0.0.1:18081", "admin", "admin1234"));
                Assert.Equal((long)CGIErrorCode.HTTP_CLIENT_ERROR, cgi.LoginByPassport("http://127.0.0.1:18081", "admin", "passport"));
                Assert.False(cgi.IsLogin);
            }
        }

        #endregion

        #region A CGI request and its outcomes

        [Fact]
        public void Send_Request_reads_a_CGI_answer()
        {
            var cgi = new BaseCGI.BaseCGI();
            // JsonData holds the parsed answer, so the sid can be read from it.
            CGIResult ok = cgi.Send_Request(StubFixture.Site, LoginCgi, "account=admin&password=admin1234");
            Assert.Equal(CGIErrorCode.SUCCESS, ok.ErrorCode);
            Assert.NotEmpty((string)ok.JsonData["sid"]);

            CGIResult fail = cgi.Send_Request(StubFixture.Site, LoginCgi, "account=admin&password=wrong");
            Assert.Equal(CGIErrorCode.AUTHENTICATION_FAIL, fail.ErrorCode);
            // AdmErrorCode and Message carry the stub's own error_code and error_msg, next to the
            // mapped ErrorCode.
            Assert.Equal(5001, fail.AdmErrorCode);
            Assert.Equal("authentication failed", fail.Message);
        }

        [Fact]
        public void Send_Request_answers_that_are_not_JSON_or_empty()
        {
            File.WriteAllText(Path.Combine(_stub.Root, "note.txt"), "not JSON");
            File.WriteAllText(Path.Combine(_stub.Root, "empty.txt"), "");
            var cgi = new BaseCGI.BaseCGI();

            // The stub answers a POST on /files/ with the file's bytes. Text that is not JSON
            // gives EMPTY_RESULT, with the raw text in JsonText and the parse exception in
            // Information.
            CGIResult text = cgi.Send_Request(StubFixture.Site, "/files/note.txt", "");
            Assert.Equal(CGIErrorCode.EMPTY_RESULT, text.ErrorCode);
            Assert.Equal("not JSON", text.JsonText);
            Assert.IsAssignableFrom<Exception>(text.Information);

            CGIResult empty = cgi.Send_Request(StubFixture.Site, "/files/empty.txt", "");
            Assert.Equal(CGIErrorCode.EMPTY_RESULT, empty.ErrorCode);
            Assert.Null(empty.JsonData);
        }

        [Fact]
        public void Send_Request_errors_reach_ErrHandler()
        {
            var errors = new List<CGIResult>();
            var cgi = new BaseCGI.BaseCGI();
            // Only failed requests are handed to the handler; the check at the end expects exactly
            // the two failures below.
            cgi.ErrHandler = (method, path, ret) => errors.Add(ret);

            CGIResult missing = cgi.Send_Request(StubFixture.Site, "/files/missing.txt", "");
            Assert.Equal(CGIErrorCode.HTTP_CLIENT_ERROR, missing.ErrorCode);
            // A 404 gives HTTP_CLIENT_ERROR, with the HttpResponseMessage kept in Information.
            Assert.Equal(HttpStatusCode.NotFound, ((HttpResponseMessage)missing.Information).StatusCode);

            // Nothing listens on loopback port 1, so the connection fails and gives NETWORK_ERROR.
            CGIResult refused = cgi.Send_Request("http://127.0.0.1:1", LoginCgi, "");
            Assert.Equal(CGIErrorCode.NETWORK_ERROR, refused.ErrorCode);

            // Both failures reached ErrHandler, in the order they happened.
            Assert.Equal(new[] { missing, refused }, errors);
        }

        #endregion

        #region Uploads, downloads and StopRequest

        [Fact]
        public void Send_UploadFile_Request_puts_the_file_in_chunks()
        {
            byte[] data = Data(2500000);
            string local = LocalFile(data);
            var cgi = new BaseCGI.BaseCGI();
            long sent = 0;
            // The sum of BytesSent must equal the file length, so each event reports only the
            // bytes of its own piece, not a running total.
            cgi.OnUploadFileProgress += info => sent += info.BytesSent;

            // Chunks larger than the 1 MB buffer and no multiple of it: each call sends its own chunk only.
            const int chunk = 1500000;
            // For 2,500,000 bytes the calls go at offsets 0 and 1,500,000. The second call asks
            // for 1,500,000 bytes, but only 1,000,000 remain. The offset in the URL matches the
            // read offset, so the stub writes each chunk where it was read.
            for (long offset = 0; offset < data.Length; offset += chunk)
            {
                CGIResult ret = cgi.Send_UploadFile_Request(StubFixture.Site, "/files/up/chunked.bin?offset=" + offset, local, offset, chunk);
                Assert.Equal(CGIErrorCode.SUCCESS, ret.ErrorCode);
            }
            Assert.Equal(data.Length, sent);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_stub.Root, "up", "chunked.bin")));
        }

        [Fact]
        public void Send_UploadFile_Request2_puts_the_chunks_of_an_open_stream()
        {
            byte[] data = Data(2500000);
            string local = LocalFile(data);
            var cgi = new BaseCGI.BaseCGI();
            long sent = 0;
            cgi.OnUploadFileProgress += info => sent += info.BytesSent;

            // Chunks larger than the 1 MB buffer and no multiple of it.
            const int chunk = 1500000;
            // One stream serves every call. The test never seeks it, so each call must read from
            // the offset it is given.
            using (var stream = File.OpenRead(local))
            {
                for (long offset = 0; offset < data.Length; offset += chunk)
                {
                    CGIResult ret = cgi.Send_UploadFile_Request2(StubFixture.Site, "/files/up/stream.bin?offset=" + offset, stream, local, offset, chunk);
                    Assert.Equal(CGIErrorCode.SUCCESS, ret.ErrorCode);
                }
            }
            Assert.Equal(data.Length, sent);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_stub.Root, "up", "stream.bin")));
        }

        [Fact]
        public void Send_UploadSmallFile_Request_puts_the_whole_file()
        {
            byte[] data = Data(5000);
            string local = LocalFile(data);
            var cgi = new BaseCGI.BaseCGI();

            // With no offset in the URL, the stub's PUT replaces the whole file. The second
            // overload takes the caller's HttpClient and an open stream instead of a path.
            CGIResult ret = cgi.Send_UploadSmallFile_Request(StubFixture.Site + "/files/small/one.bin", "upload", local);
            Assert.Equal(CGIErrorCode.SUCCESS, ret.ErrorCode);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_stub.Root, "small", "one.bin")));

            using (var client = new HttpClient())
            using (var stream = File.OpenRead(local))
            {
                ret = cgi.Send_UploadSmallFile_Request(StubFixture.Site + "/files/small/two.bin", client, stream);
            }
            Assert.Equal(CGIErrorCode.SUCCESS, ret.ErrorCode);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_stub.Root, "small", "two.bin")));
        }

        [Fact]
        public void Send_DownloadFile_Request_gets_ranges_into_place()
        {
            byte[] data = Data(200000);
            File.WriteAllBytes(Path.Combine(_stub.Root, "ranged.bin"), data);
            // GetTempFileName creates an empty file. Because the second half is written first,
            // each call must write at its offset rather than append.
            string local = Path.GetTempFileName();
            var cgi = new BaseCGI.BaseCGI();
            long received = 0;
            cgi.OnDownloadFileProgress += info => received += info.BytesReceived;

            // The second half first: each part lands at its own offset.
            Assert.Equal(CGIErrorCode.SUCCESS, cgi.Send_DownloadFile_Request(StubFixture.Site, "/files/ranged.bin", local, 100000, 100000).ErrorCode);
            Assert.Equal(CGIErrorCode.SUCCESS, cgi.Send_DownloadFile_Request(StubFixture.Site, "/files/ranged.bin", local, 0, 100000).ErrorCode);
            // The stub serves each Range request with 206, and the two parts' BytesReceived add up
            // to 200,000.
            Assert.Equal(data.Length, received);
            Assert.Equal(data, File.ReadAllBytes(local));
        }

        [Fact]
        public void Send_DownloadFile_Request_gets_the_whole_file()
        {
            byte[] data = Data(300000);
            File.WriteAllBytes(Path.Combine(_stub.Root, "whole.bin"), data);
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var cgi = new BaseCGI.BaseCGI();
            var progress = new List<double>();
            // Progress comes as a percentage; the list is read under the same lock it is filled
            // under.
            cgi.OnDownloadProgress += p => { lock (progress) progress.Add(p); };

            // Without an offset or length, the whole file is fetched; this call's result code is
            // not checked.
            cgi.Send_DownloadFile_Request(StubFixture.Site, "/files/whole.bin", local);
            Assert.Equal(data, File.ReadAllBytes(local));
            lock (progress)
            {
                Assert.NotEmpty(progress);
                Assert.All(progress, p => Assert.InRange(p, 0, 100));
            }

            // A file the NAS does not have fails.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Here a file the server lacks gives NETWORK_ERROR, whereas Send_Request reports a 404
            // as HTTP_CLIENT_ERROR.
            Assert.Equal(CGIErrorCode.NETWORK_ERROR, cgi.Send_DownloadFile_Request(StubFixture.Site, "/files/missing.bin", missing).ErrorCode);
        }

        [Fact]
        public void Transfers_run_without_a_progress_handler()
        {
            byte[] data = Data(3000);
            string local = LocalFile(data);
            var cgi = new BaseCGI.BaseCGI();

            // No progress handler is attached, so every transfer here must run with no
            // subscribers.
            Assert.Equal(CGIErrorCode.SUCCESS, cgi.Send_UploadFile_Request(StubFixture.Site, "/files/quiet.bin?offset=0", local, 0, data.Length).ErrorCode);
            using (var stream = File.OpenRead(local))
            {
                Assert.Equal(CGIErrorCode.SUCCESS, cgi.Send_UploadFile_Request2(StubFixture.Site, "/files/quiet2.bin?offset=0", stream, local, 0, data.Length).ErrorCode);
            }
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_stub.Root, "quiet2.bin")));

            string back = Path.GetTempFileName();
            // Reads back quiet.bin, which the first upload in this test stored.
            Assert.Equal(CGIErrorCode.SUCCESS, cgi.Send_DownloadFile_Request(StubFixture.Site, "/files/quiet.bin", back, 0, data.Length).ErrorCode);
            Assert.Equal(data, File.ReadAllBytes(back));
        }

        [Fact]
        public void StopRequest_ends_a_transfer_early()
        {
            // 3 MiB is 3,145,728 bytes; each handler calls StopRequest on the first progress
            // event.
            byte[] data = Data(3 * 1024 * 1024);
            string local = LocalFile(data);
            var cgi = new BaseCGI.BaseCGI();
            cgi.OnUploadFileProgress += info => cgi.StopRequest();
            cgi.OnDownloadFileProgress += info => cgi.StopRequest();

            CGIResult up = cgi.Send_UploadFile_Request(StubFixture.Site, "/files/stopped.bin?offset=0", local, 0, data.Length);
            // A stopped upload still reports SUCCESS, with exactly one 1 MiB buffer stored before
            // the stop.
            Assert.Equal(CGIErrorCode.SUCCESS, up.ErrorCode);
            Assert.Equal(1024 * 1024, new FileInfo(Path.Combine(_stub.Root, "stopped.bin")).Length);

            File.WriteAllBytes(Path.Combine(_stub.Root, "whole-stop.bin"), data);
            string back = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            cgi.Send_DownloadFile_Request(StubFixture.Site, "/files/whole-stop.bin", back, 0, data.Length);
            // A stopped download leaves between 1 byte and 1 MiB in the local file.
            Assert.InRange(new FileInfo(back).Length, 1, 1024 * 1024);
        }

        #endregion
    }
}
