/*
 * Console updater. If the installed main executable's product version is below the target, it
 * kills the running client processes and downloads a fixed file list into a fresh temp folder. It
 * then deletes obsolete executables, copies the downloads over the application folder and starts
 * the main executable. Do runs the whole update and signals "already up to date" by throwing
 * IsNewstException, which Main catches ahead of the general handler. Every other failure ends with
 * a message and a keypress wait; only a finished update launches the program.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;

namespace LanviTec
{
    class Program
    {
        /// <summary>
        /// Process names without .exe, as Process.ProcessName reports them; any running process
        /// with one of these names is killed before files are replaced.
        /// </summary>
        static readonly List<string> _stopExeFileNames = new List<string>() { "云上资料编制软件", "云上资料客户端", "云上工程资料软件" };
        /// <summary>
        /// Executables removed from the application folder before the downloaded files are copied
        /// in.
        /// </summary>
        static readonly List<string> _deleteFileNames = new List<string>() { "云上资料客户端.exe", "云上工程资料软件.exe" };
        const string _exeFileName = "云上资料编制软件.exe";

        const string _newVersion = "2.0.2.1";
        /// <summary>
        /// The updateUrl appSetting overrides the built-in base address; it must end with a slash,
        /// since the runtime folder and file name are appended to it directly.
        /// </summary>
        static readonly string _resUrl = ConfigurationManager.AppSettings["updateUrl"] ?? "http://updates.example/software/zly/upgrader/2.0.2.1/";
        /// <summary>
        /// Every listed file is downloaded; if any one still fails after five tries the update
        /// aborts before any file in the application folder is changed.
        /// </summary>
        static readonly List<string> _resFileNameList = new List<string>() {
            "AxInterop.CELL50LibU.dll",
            "ImageComboBox.dll",
            "Interop.CELL50LibU.dll",
            "itextsharp.dll",
            "log4net.dll",
            "Newtonsoft.Json.dll",
            "NY.CellV2.dll",
            "NY.Common.dll",
            "BraroRiaV2.dll",
            "NYAppCommonV2.dll",
            "stdole.dll",
            "云上资料编制软件.exe",
            "云上资料编制软件.exe.config",
        };

        /// <summary>
        /// Private to the updater; Main only shows its message to the user.
        /// </summary>
        class BizException : Exception
        {
            public BizException(string message) : base(message) { }
        }

        class IsNewstException : BizException
        {
            public IsNewstException() : base("软件已是最新版本，不必更新") { }
        }

        /// <summary>
        /// IsNewstException must be caught before Exception because it derives from it; otherwise
        /// the up-to-date case would be reported as a failure.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("开始更新程序");
            try
            {
                Do();

                string targetExeFileName = Path.Combine(System.Windows.Forms.Application.StartupPath, _exeFileName);
                Console.WriteLine("启动'云上资料编制软件.exe'");
                Process.Start(targetExeFileName);
                return;
            }
            catch (IsNewstException)
            {
                Console.WriteLine("软件已是最新版本，不必更新");
                Console.WriteLine("按任意键退出...");
                Console.ReadKey();
            }
            catch (Exception e)
            {
                Console.WriteLine("更新失败:" + e.Message);
                Console.WriteLine("按任意键退出...");
                Console.ReadKey();
            }

            return;
        }

        private static void Do()
        {
            string willUpgradeExeFileName = _exeFileName;
            string targetExeFileName = Path.Combine(System.Windows.Forms.Application.StartupPath, willUpgradeExeFileName);
            // A missing main executable skips the version check and a full install proceeds;
            // otherwise its ProductVersion must parse as a Version, or the constructor throws and
            // Main reports a failure.
            if (File.Exists(targetExeFileName))
            {
                string version = FileVersionInfo.GetVersionInfo(targetExeFileName).ProductVersion;
                Version targetVersion = new Version(version);
                Version newVersion = new Version(_newVersion);

                if (targetVersion >= newVersion)
                {
                    throw new IsNewstException();
                }
            }


            Console.WriteLine("尝试关闭主程序");
            int tryCount = 0;
            // Killing is retried up to five times, one second apart; an exception anywhere in the
            // scan restarts it from the first process, and the fifth failure aborts with a
            // BizException.
            while (true)
            {
                tryCount++;
                try
                {
                    Process[] processes = Process.GetProcesses();
                    foreach (Process process in processes)
                    {
                        if (_stopExeFileNames.Contains(process.ProcessName))
                        {
                            for (int i = 0; i < process.Threads.Count; i++)
                            {
                                process.Threads[i].Dispose();
                            }
                            process.Kill();
                        }
                    }
                }
                catch (Exception e)
                {
                    if (tryCount >= 5)
                    {
                        throw new BizException("关闭主程序失败超过多次," + e.Message);
                    }
                    Console.WriteLine("关闭主程序失败，" + e.Message);
                    Console.WriteLine("稍等片刻再次尝试");
                    // Join on the current thread with a timeout simply blocks for one second
                    // before the next scan.
                    Thread.CurrentThread.Join(1000); continue;
                }

                break;
            }


            // A timestamped folder name keeps each run's downloads apart from those of earlier
            // runs.
            string tempFolder = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "galrirex_upgrader_files_" + DateTime.Now.ToString("yyMMddHHmmss"));
            // Takes the first character of the runtime version, e.g. "4" from 4.0.30319, which
            // selects the net4 folder on the server.
            string netVersion = Environment.Version.ToString()[0].ToString();

            Console.WriteLine("开始下载文件");
            DownloadRes(netVersion, tempFolder);


            Console.WriteLine("开始更新文件");
            if (_deleteFileNames?.Count > 0)
            {
                foreach (string deleleName in _deleteFileNames)
                {
                    string targetPath = Path.Combine(System.Windows.Forms.Application.StartupPath, deleleName);
                    if (File.Exists(targetPath))
                    {
                        Console.WriteLine("清除文件:" + deleleName);
                        File.Delete(targetPath);
                    }
                }
            }
            // Only the top level of the temp folder is read, and each file is copied flat into the
            // application folder, overwriting an existing one.
            string[] resFileNames = Directory.GetFiles(tempFolder);
            foreach (string resFileName in resFileNames)
            {
                string fileName = Path.GetFileName(resFileName);

                Console.WriteLine("更新文件:" + fileName);
                string targetPath = Path.Combine(System.Windows.Forms.Application.StartupPath, fileName);
                File.Copy(resFileName, targetPath, true);
            }

            Console.WriteLine("文件更新完毕");
        }

        private static void DownloadRes(string netVersion, string targetFolder)
        {
            if (!Directory.Exists(targetFolder)) Directory.CreateDirectory(targetFolder);
            using (WebClient client = new WebClient())
            {
                foreach (string resFileName in _resFileNameList)
                {
                    // Each file gets up to five tries, two seconds apart, and the counter starts
                    // again for the next file.
                    int tryCount = 0;
                    Console.WriteLine("下载文件:" + resFileName);
                    while (true)
                    {
                        tryCount++;
                        string url = _resUrl + "net" + netVersion + "/" + resFileName;
                        try
                        {
                            // Slashes in a listed name become backslashes, so a name may carry a
                            // subfolder, which is created first.
                            string fullFileName = Path.Combine(targetFolder, resFileName.Replace("/", @"\"));
                            string floder = Path.GetDirectoryName(fullFileName);
                            if (!Directory.Exists(floder)) Directory.CreateDirectory(floder);
                            // break leaves the retry loop only after a successful download; a
                            // failure falls through to the try-count check.
                            client.DownloadFile(url, fullFileName); break;
                        }
                        catch(Exception e)
                        {
                            Console.WriteLine("下载出错," + e.Message + " url:" + url);
                        }

                        if (tryCount >= 5)
                        {
                            throw new BizException("下载出错超过多次");
                        }
                        Console.WriteLine("暂停片刻再次尝试下载:" + resFileName);
                        Thread.Sleep(2000);
                    }
                }
            }
        }
    }
}
