using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using LdapSynchronizationEngine;

namespace NorvinixLdapSynchronizationService
{
    /// <summary>
    /// "--install" registers this program as the Windows service and starts it, "--uninstall" stops
    /// and removes it. With no argument it synchronizes the saved config at once and then every
    /// hour: as the service when Windows runs it, in the console otherwise.
    /// </summary>
    public static class Program
    {
        public const string WindowsServiceName = "Norvinix Ldap Synchronization Service";

        public static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "--install":
                    var exe = Process.GetCurrentProcess().MainModule.FileName;
                    return Sc("create \"" + WindowsServiceName + "\" binPath= \"\\\"" + exe + "\\\"\" start= auto") == 0
                        ? Sc("start \"" + WindowsServiceName + "\"")
                        : 1;
                case "--uninstall":
                    // A service that is not running refuses the stop; the delete still goes on.
                    Sc("stop \"" + WindowsServiceName + "\"");
                    return Sc("delete \"" + WindowsServiceName + "\"");
                default:
                    if (Environment.UserInteractive)
                    {
                        using (StartSynchronizing())
                        {
                            Thread.Sleep(Timeout.Infinite);
                        }
                    }
                    else
                    {
                        ServiceBase.Run(new SynchronizationService());
                    }
                    return 0;
            }
        }

        /// <summary>
        /// Synchronizes at once and then every hour, until the timer is disposed.
        /// </summary>
        private static Timer StartSynchronizing()
        {
            return new Timer(c => SynchronizeOnce(), null, TimeSpan.Zero, TimeSpan.FromHours(1));
        }

        /// <summary>
        /// Loads the saved config and synchronizes it, writing each group's number of users or the
        /// error.
        /// </summary>
        public static void SynchronizeOnce()
        {
            try
            {
                if (Engine.Instance.LoadConfig() == null)
                {
                    Log("No saved config at " + Engine.ConfigPath);
                    return;
                }
                foreach (var group in Engine.Instance.Synchronize())
                {
                    Log(group.Key + ": " + group.Value + " users");
                }
            }
            catch (Exception e)
            {
                Log("Synchronization failed: " + e.Message);
            }
        }

        /// <summary>
        /// To the console and to a log file beside the program, which is all a service has.
        /// </summary>
        private static void Log(string text)
        {
            var line = DateTime.Now + " " + text;
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorvinixLdapSynchronizationService.log"),
                line + Environment.NewLine);
        }

        private static int Sc(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("sc.exe", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private class SynchronizationService : ServiceBase
        {
            private Timer timer;

            protected override void OnStart(string[] args)
            {
                timer = StartSynchronizing();
            }

            protected override void OnStop()
            {
                timer.Dispose();
            }
        }
    }
}
