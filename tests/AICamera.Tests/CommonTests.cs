using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AICameraCommon.Models;
using AICameraCommon.Network;
using AICameraCommon.Utils;
using CameraStandIn;
using Xunit;

namespace AICamera.Tests
{
    public class CommonTests
    {
        private const string DeviceInfo = "/stw-cgi/system.cgi?msubmenu=deviceinfo&action=view";

        private static CgiRequest Request(string address, params AccountInfo[] accounts)
        {
            return new CgiRequest { Ip = address, Url = "http://" + address + DeviceInfo, AccountInfoList = new List<AccountInfo>(accounts) };
        }

        [Fact]
        public void CgiCallLogsInWithTheFirstAccountTheCameraAccepts()
        {
            using (var camera = new StandInCamera("admin", "secret"))
            {
                camera.SetContents(DeviceInfo, "Model=X");
                var good = new AccountInfo { Id = "admin", Password = "secret" };

                // The first account has the wrong password, so success here shows the service
                // moving on to the next account in the list after the camera refuses one.
                var response = new CameraCgiService().GetCgiString(
                    Request(camera.Address, new AccountInfo { Id = "admin", Password = "wrong" }, good), default, ContentsFormat.Raw);

                Assert.True(response.Success);
                Assert.Equal("Model=X", response.Contents);
                // Same rather than Equal: the response must hand back the very account object that
                // logged in, so callers can tell which account worked.
                Assert.Same(good, response.AccountInfo);
            }
        }

        [Fact]
        public async Task CgiCallFailuresAreToldApart()
        {
            var service = new CameraCgiService();
            using (var camera = new StandInCamera("admin", "secret"))
            {
                var refused = await service.GetCgiString(Request(camera.Address, new AccountInfo { Id = "admin", Password = "x" }), default, 2000);
                Assert.False(refused.Success);
                Assert.Equal(CgiErrorType.Unauthorized, refused.ErrorStatus);
            }

            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint. The
            // started listener accepts connections but never answers, so only the time limit can
            // end the call.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var watch = Stopwatch.StartNew();
                var response = await service.GetCgiString(
                    Request("127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port, new AccountInfo { Id = "a", Password = "b" }), default, 1000);
                Assert.Equal(CgiErrorType.Timeout, response.ErrorStatus);
                // The call must end with Timeout, and well inside 4 s, so the service is not left
                // waiting with no limit on a silent host.
                Assert.True(watch.ElapsedMilliseconds < 4000);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public async Task BulkCallsBackOncePerRequest()
        {
            using (var camera = new StandInCamera("admin", "secret"))
            {
                camera.SetContents(DeviceInfo, "ok");
                var account = new AccountInfo { Id = "admin", Password = "secret" };
                var requests = new List<CgiRequest> { Request(camera.Address, account), Request(camera.Address, account), Request(camera.Address, account) };
                var answered = new List<CgiRequest>();

                // The lock guards the list because the callbacks for the three requests may run on
                // different threads at once.
                await new CameraCgiService().GetCgiStringBulk(requests, (response, ct) => { lock (answered) answered.Add(response.CgiRequest); }, CancellationToken.None);

                Assert.Equal(3, answered.Count);
                // Each original request object must come back through response.CgiRequest, which
                // lets a caller match every answer to its request.
                Assert.All(requests, r => Assert.Contains(r, answered));
            }
        }

        [Fact]
        public void EncryptedAccountDecryptsToWhatWasStored()
        {
            // A non-ASCII password checks that such characters survive encryption and both decrypt
            // paths.
            var cipher = StrongPW.EncryptPassword("pa55wörd");
            Assert.NotEqual("pa55wörd", cipher);
            Assert.Equal("pa55wörd", StrongPW.DecryptPassword(cipher));
            Assert.Equal("pa55wörd", StrongPW.DecryptPasswordForClient(cipher));
        }

        [Fact]
        public void HitmapMarksTheCellsOfANormalizedBoxAndSurvivesBase64()
        {
            var hitmap = new ObjHitmap();
            hitmap.SetBox(0.5, 0.25, 0.0, 0.0);   // columns 0-15, rows 0-3, edges given in reverse

            var copy = new ObjHitmap();
            copy.SetBase64(hitmap.GetBase64());

            for (int row = 0; row < 16; row++)
            {
                // Half the width sets 16 of a row's 32 bits, and a quarter of the height marks 4
                // of the 16 rows. The expected 0xFFFF0000 puts column 0 in the highest bit. The
                // copy rebuilt from Base64 must match every row.
                Assert.Equal(row < 4 ? 0xFFFF0000u : 0u, copy.lstHitmap[row]);
            }
        }
    }
}
