/*
 * Holds a branch code and name as two plain string properties, COD_FILIAL and FILIAL.
 */
namespace WelroFen.Repository.SmartSales
{
    public class Filial
    {
        public string COD_FILIAL { get; set; }
        public string FILIAL { get; set; }
    }
}
