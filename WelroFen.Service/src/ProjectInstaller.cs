/*
 * Installer that installation tools find through RunInstaller(true). Its constructor builds a
 * service installer and a process installer and adds both to Installers. GetConfigurationValue
 * reads both from the appSettings of this assembly's own .config file, and falls back to built-in
 * defaults for its two known keys. The service is registered to start automatically. It runs as
 * LocalSystem unless serviceAccount holds some other value, in which case it runs under a user
 * account.
 */
using System;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace WelroFen.Service
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        private readonly ServiceProcessInstaller processInstaller;
        private readonly ServiceInstaller serviceInstaller;

        public ProjectInstaller()
            : base()
        {
            InitializeComponent();

            this.processInstaller = GetServiceProcessInstaller();
            this.serviceInstaller = GetServiceInstaller();

            Installers.Add(this.serviceInstaller);
            Installers.Add(this.processInstaller);
        }

        private ServiceInstaller GetServiceInstaller()
        {
            var serviceInstaller = new ServiceInstaller();
            // The service sets its own ServiceName to "WelroFenService" in its constructor,
            // whatever this setting holds.
            serviceInstaller.ServiceName = GetConfigurationValue("serviceName");
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            return serviceInstaller;
        }

        private ServiceProcessInstaller GetServiceProcessInstaller()
        {
            var serviceProcessInstaller = new ServiceProcessInstaller();
            // Only the exact, case-sensitive text LocalSystem selects that account; any other
            // value, including an empty string, gives ServiceAccount.User.
            if (GetConfigurationValue("serviceAccount") == "LocalSystem")
                serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            else
                serviceProcessInstaller.Account = ServiceAccount.User;

            return serviceProcessInstaller;
        }

        private string GetConfigurationValue(string key)
        {
            // Opens the .config that belongs to this assembly's file, not the .config of whatever
            // process is running the installer.
            Configuration conf = ConfigurationManager.OpenExeConfiguration(
                    Assembly.GetAssembly(typeof(ProjectInstaller)).Location);

            if (conf.AppSettings.Settings[key] != null)
            {
                var secureStringValue = conf.AppSettings.Settings[key].Value;
                return secureStringValue;
            }
            else
            {
                // A missing serviceName falls back to WelroFenService and a missing serviceAccount
                // to LocalSystem; any other missing key reaches the throw below.
                switch (key)
                {
                    case "serviceName":
                        return "WelroFenService";

                    case "serviceAccount":
                        return "LocalSystem";
                }

                throw new IndexOutOfRangeException("Settings collection does not contain the requested key: serviceName or serviceAccount ");
            }
        }

        private static void SetRecoveryOptions(string serviceName)
        {
            int exitCode;
            using (var process = new System.Diagnostics.Process())
            {
                var startInfo = process.StartInfo;
                // Runs sc failure for the named service: actions= restart/60000 restarts it 60
                // seconds after a failure, and reset= 0 sets the failure-count reset period to
                // zero. A nonzero exit code from sc throws.
                startInfo.FileName = "sc";
                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                // tell Windows that the service should restart if it fails
                startInfo.Arguments = string.Format("failure \"{0}\" reset= 0 actions= restart/60000", serviceName);

                process.Start();
                process.WaitForExit();

                exitCode = process.ExitCode;
            }
            if (exitCode != 0)
                throw new InvalidOperationException();
        }
    }
}
