using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The upgrader (002) run as a user runs it, against a folder served by Python's http.server on this machine.
    /// </summary>
    public class UpgraderTests : IDisposable
    {
        const string ExeName = "云上资料编制软件.exe";
        static readonly string[] ServedNames = {
            "AxInterop.CELL50LibU.dll", "ImageComboBox.dll", "Interop.CELL50LibU.dll", "itextsharp.dll", "log4net.dll",
            "Newtonsoft.Json.dll", "NY.CellV2.dll", "NY.Common.dll", "BraroRiaV2.dll", "NYAppCommonV2.dll", "stdole.dll",
            ExeName, ExeName + ".config" };

        readonly string _root = Path.Combine(Path.GetTempPath(), "upgrader_" + Guid.NewGuid().ToString("N"));
        readonly string _served;
        readonly Process _server;
        readonly int _port;

        public UpgraderTests()
        {
            // This folder under "upd" must match the updateUrl written in RunUpgrader, plus the
            // "net4" folder below it.
            _served = Path.Combine(_root, "upd", "software", "zly", "upgrader", "2.0.2.1", "net4");
            Directory.CreateDirectory(_served);
            foreach (var name in ServedNames)
            {
                string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
                // Files that were not built are served as placeholder text. The tests compare
                // bytes, so either content works.
                if (File.Exists(built)) File.Copy(built, Path.Combine(_served, name));
                else File.WriteAllText(Path.Combine(_served, name), "placeholder for " + name);
            }
            // The listener only finds a free port and is stopped at once, so Python's http.server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {_port} --bind 127.0.0.1 --directory {Path.Combine(_root, "upd")}")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // This waits up to 50 × 100 ms = 5 s for the server to accept a connection. If it
            // never does, the constructor still returns.
            for (int i = 0; i < 50; i++)
            {
                try { using (new TcpClient("127.0.0.1", _port)) break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        string RunUpgrader(string installDir)
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LanviTec.exe"), Path.Combine(installDir, "LanviTec.exe"));
            File.WriteAllText(Path.Combine(installDir, "LanviTec.exe.config"),
                $"<?xml version=\"1.0\"?><configuration><appSettings><add key=\"updateUrl\" value=\"http://127.0.0.1:{_port}/software/zly/upgrader/2.0.2.1/\"/></appSettings></configuration>");
            // the output goes to a file: the program it starts inherits the handle and may outlive it
            var info = new ProcessStartInfo("sh", "-c \"mono LanviTec.exe > upgrader.log 2>&1 < /dev/null\"")
            { WorkingDirectory = installDir, UseShellExecute = false };
            // TEMP points into _root, so anything the upgrader puts there is matched by the pkill
            // and deleted in Dispose.
            info.EnvironmentVariables["TEMP"] = _root;
            using (var p = Process.Start(info))
                Assert.True(p.WaitForExit(60000));
            return File.ReadAllText(Path.Combine(installDir, "upgrader.log"));
        }

        [Fact]
        public void AnOlderProgramIsReplacedByTheServedFilesAndStarted()
        {
            string install = Directory.CreateDirectory(Path.Combine(_root, "older")).FullName;
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LanviTec.exe"), Path.Combine(install, ExeName)); // version 1.0.0.0
            // The upgrader is expected to remove a file under this old name.
            File.WriteAllText(Path.Combine(install, "云上资料客户端.exe"), "old name");

            string output = RunUpgrader(install);

            Assert.Contains("文件更新完毕", output);
            Assert.Contains("启动'云上资料编制软件.exe'", output);
            foreach (var name in ServedNames)
                Assert.Equal(File.ReadAllBytes(Path.Combine(_served, name)), File.ReadAllBytes(Path.Combine(install, name)));
            Assert.False(File.Exists(Path.Combine(install, "云上资料客户端.exe")));
        }

        [Fact]
        public void TheNewestProgramIsLeftAsItIs()
        {
            string install = Directory.CreateDirectory(Path.Combine(_root, "newest")).FullName;
            // The install gets the served exe itself, so its version equals the served one and
            // nothing should download.
            File.Copy(Path.Combine(_served, ExeName), Path.Combine(install, ExeName));

            string output = RunUpgrader(install);

            Assert.Contains("软件已是最新版本", output);
            Assert.False(File.Exists(Path.Combine(install, "NY.Common.dll")));
        }

        public void Dispose()
        {
            // the server first: the pkill below also matches it, and Mono's Kill of an ended process throws
            try { _server.Kill(); } catch (InvalidOperationException) { }
            // the program the upgrader started runs under mono: found by its folder
            using (var kill = Process.Start("pkill", "-f " + _root)) kill.WaitForExit();
            // The delete may fail while files are still held, which is ignored.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }
    }
}
