/*
 * Creates the one service instance, whose constructor already reads settings, and hands it to
 * ServiceBase.Run, which blocks until the service stops; any exception is rethrown.
 */
using WelroFen.Repository.Utils;
using System;
using System.ServiceProcess;

namespace WelroFen.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            try
            {
                WelroFenService service = new WelroFenService();

                ServiceBase[] ServicesToRun = new ServiceBase[] { (WelroFenService)service };
                ServiceBase.Run(ServicesToRun);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
