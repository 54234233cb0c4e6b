/*
 * Installs or uninstalls a Windows service from an executable, and starts, stops or queries it on
 * the local machine. Each operation looks the service up by the ServiceName property, so that
 * property must be set first. Installation loads the executable's installers into a separate
 * application domain, commits them, then sets failure recovery through the sc tool.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace WelroFen.Manager.Utils
{
    public class ControlWindowsService
    {
        private string serviceName;

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public void InstallService(string exeFile, bool doInstall)
        {
            // The lookup happens first so that install runs only when the service is absent and
            // uninstall only when it is present; any other combination does nothing.
            var currService = ServiceController.GetServices(".").FirstOrDefault(s => s.ServiceName == serviceName);

            // A separate domain lets the executable's assembly be unloaded at the end, but Unload
            // is reached only when no exception leaves the using block.
            var domain = AppDomain.CreateDomain("DomainBeltaroOMS");

            // The installer is created inside that domain with the executable path and an empty
            // command line, and is then used through the unwrapped proxy.
            using (var assemblyInstaller = domain.CreateInstance(typeof(AssemblyInstaller).Assembly.FullName, typeof(AssemblyInstaller).FullName, false, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.ExactBinding, null, new object[] { exeFile, new string[0] }, null, null).Unwrap() as AssemblyInstaller)
            {

                assemblyInstaller.UseNewContext = true;
                try
                {

                    if (doInstall && currService == null)
                    {
                        // Any existing event source with this name is removed before Install runs.
                        if (EventLog.SourceExists("WelroFenService"))
                        {
                            EventLog.DeleteEventSource("WelroFenService", ".");
                        }

                        assemblyInstaller.Install(null);
                        assemblyInstaller.Commit(null);
                        // Failures here are swallowed, so a committed install is not rolled back
                        // by the outer catch just because recovery options could not be set.
                        try
                        {

                            SetRecoveryOptions(serviceName);

                        }
                        catch
                        {

                        }

                    }
                    else if (!doInstall && currService != null)
                    {
                        assemblyInstaller.Uninstall(null);
                    }
                }
                catch (Exception)
                {// rollback if any of above code fails

                    // Rollback errors are ignored so that the original exception is the one
                    // rethrown.
                    try
                    {
                        assemblyInstaller.Rollback(null);
                    }
                    catch { }
                    throw;  // rethrow

                }
                finally
                {
                    if (currService != null) { currService.Dispose(); }
                }

            }

            AppDomain.Unload(domain);
        }


        public void StartService()
        {
            try
            {

                // Refresh is needed because Status is cached on the controller; the loop polls
                // once a second until the stop finishes, and Start is then called only if the
                // service is not already running.
                using (ServiceController serviceController = ServiceController.GetServices(".").FirstOrDefault(s => s.ServiceName == this.serviceName))
                {
                    if (serviceController.Status == ServiceControllerStatus.StopPending)
                    {
                        while (serviceController.Status == ServiceControllerStatus.StopPending)
                        {
                            System.Threading.Thread.Sleep(new TimeSpan(0, 0, 1));
                            serviceController.Refresh();
                        }
                    }

                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        serviceController.Start();
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void StopService()
        {
            try
            {

                using (ServiceController serviceController = ServiceController.GetServices(".").FirstOrDefault(s => s.ServiceName == this.serviceName))
                {
                    serviceController.Stop();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns 0 when no service has the name, 1 when it exists in any state other than
        /// Running, and 2 when it is running.
        /// </summary>
        public int GetStatusService()
        {
            int value = 0;

            ServiceController[] services = ServiceController.GetServices(".");

            try
            {
                ServiceController serviceController = services.FirstOrDefault(s => s.ServiceName == this.serviceName);

                if (serviceController != null)
                {
                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        value = 1;
                    }
                    else if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        value = 2;
                    }
                }


                return value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs "sc failure" hidden and waits for it to finish, raising InvalidOperationException
        /// on any nonzero exit code.
        /// </summary>
        private static void SetRecoveryOptions(string serviceName)
        {
            int exitCode;
            using (var process = new Process())
            {
                var psi = process.StartInfo;
                psi.FileName = "sc";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                // A null name becomes empty, and embedded quotes are backslash-escaped so the name
                // stays one quoted argument.
                string quotedName = (serviceName ?? string.Empty).Replace("\"", "\\\"");
                // The reset value of 86400 seconds clears the failure count after one day, and
                // each of the first two failures restarts the service after a 120000 ms
                // (two-minute) delay.
                psi.Arguments = string.Format("failure \"{0}\" reset= 86400 actions= restart/120000/restart/120000//", quotedName);
                process.Start();

                process.WaitForExit();

                exitCode = process.ExitCode;

                process.Close();
            }

            if (exitCode != 0)
                throw new InvalidOperationException();
        }

    }
}
