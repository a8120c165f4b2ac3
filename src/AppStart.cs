/*
 * Launches the updater and then the main program, and exits. Unless the first argument is "I" in
 * any case, Main starts Updater.exe if it is found in the base directory, then runs MelnoVia.exe.
 * The first argument goes to MelnoVia.exe only when it contains "COM". When IsWin7System is false,
 * RunExe first puts the XP build of NetDimension.NanUI.dll in place of the normal one. Finally
 * blocks in Main and RunExe call Environment.Exit(0), so the process ends with code 0 even after a
 * caught error.
 */
namespace MelnoVia.AppUpdater
{
    using System;
    using System.Windows;
    using System.IO;
    using System.Diagnostics;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    //////////////////////////////////////////////////////////

    public static class AppStart
    {
        /// <summary>
        /// 启动入口.
        /// 第一个参数为I时直接退出,否则启动Updater.exe,再启动主程序并传递COM启动参数.
        /// </summary>
        /// <param name="args">启动参数</param>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // COM启动参数
                var needExit = false;
                if (args.Length > 0 && args[0] != null && args[0].ToUpper() == "I")
                {
                    needExit = true;
                }
                string arg_comserver = "";
                // The test is on the upper-cased text, but the argument is passed on as typed:
                // "-ComServer" matches and reaches MelnoVia.exe unchanged, while "I" and no
                // arguments both leave it empty.
                if (args.Length > 0 && args[0] != null && args[0].ToUpper().Contains("COM"))
                {
                    arg_comserver = args[0];
                }
                if (needExit)
                {
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    // Process.Start does not wait, so the updater and the main program start
                    // almost together.
                    RunUpdateExe();
                    RunExe(arg_comserver);
                }
            }
			catch (Exception e) 
			{
                Console.WriteLine(e.Message);
				return;
			}
            finally
            {
                Environment.Exit(0);
            }
        }

        private static void RunUpdateExe()
        {
            // Failures here, such as a missing or locked Updater.exe, are ignored so the main
            // program still starts.
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");
                if (File.Exists(path))
                {
                    System.Diagnostics.Process.Start(path);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void RunExe(string arguments)
        {
            try
            {
                string exe = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MelnoVia.exe");
                if (!string.IsNullOrEmpty(exe) && File.Exists(exe))
                {
                    // The DLL swap only happens when the NT major version is below 6, for example
                    // XP at 5.1.
                    if (!IsWin7System)
                    {
                        string xpdll = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NetDimension.NanUI.XP.dll");
                        string nanuiDll = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NetDimension.NanUI.dll");
                        if (File.Exists(xpdll))
                        {
                            if (File.Exists(nanuiDll))
                            {
                                File.Delete(nanuiDll);
                            }
                            // Replaces NetDimension.NanUI.dll with the XP build under the same
                            // name, so MelnoVia.exe loads it. The XP file is consumed by the move,
                            // so later runs skip this step.
                            File.Move(xpdll, nanuiDll);
                        }
                    }
                    Process.Start(exe, arguments);
                }
            }
			catch (Exception e) 
			{
                MessageBox.Show(e.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
            finally
            {
                Environment.Exit(0);
            }
        }

        public static bool IsWin7System
        {
            get
            {
                // Major version 6 or higher on the NT platform counts as true; any other platform
                // gives false.
                return Environment.OSVersion.Platform == PlatformID.Win32NT && (Environment.OSVersion.Version.Major >= 6);
            }
        }
    }
}
