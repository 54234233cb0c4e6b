using System.Resources;

namespace WelroFen.Repository.Properties
{
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(Resources));

        internal static string LoadOMSReturns => resourceManager.GetString(nameof(LoadOMSReturns));

        internal static string GetOMSReturns => resourceManager.GetString(nameof(GetOMSReturns));

        internal static string GetParcelaValeOmni => resourceManager.GetString(nameof(GetParcelaValeOmni));

        internal static string GetOMSTipoPgto => resourceManager.GetString(nameof(GetOMSTipoPgto));
    }
}
