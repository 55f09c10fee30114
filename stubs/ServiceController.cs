// Stand-in for the Windows service manager behind System.ServiceProcess.ServiceController, used by
// ElleTor only (Mono's throws NotImplementedException on Linux). A service is installed when
// HKLM\SYSTEM\CurrentControlSet\Services\<name> holds its exe's ImagePath (service.sh install
// writes it); it runs while the pid in /tmp/<name>.lock, which mono-service writes, is alive.
// Start and Stop hand on to service.sh beside that exe.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, StartPending = 2, StopPending = 3, Running = 4, ContinuePending = 5, PausePending = 6, Paused = 7 }

    public class ServiceController : System.ComponentModel.Component
    {
        public string ServiceName { get; set; }

        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        private string ImagePath
        {
            get
            {
                object o = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + ServiceName, "ImagePath", null);
                if (o == null)
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return o.ToString();
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                _ = ImagePath; // throws while the service is not installed
                string lockFile = Path.Combine("/tmp", ServiceName + ".lock");
                if (File.Exists(lockFile) && Directory.Exists("/proc/" + File.ReadAllText(lockFile).Trim()))
                    return ServiceControllerStatus.Running;
                return ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            Run("start");
        }

        public void Stop()
        {
            Run("stop");
        }

        private void Run(string verb)
        {
            string exe = ImagePath;
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(Path.GetDirectoryName(exe), "service.sh") + "\" " + verb + " \"" + exe + "\"");
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("Cannot " + verb + " service " + ServiceName + " on computer '.'.");
            }
        }
    }
}
