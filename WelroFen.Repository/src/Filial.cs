/*
 * Plain data holder with two string properties, COD_FILIAL and FILIAL, and no behaviour.
 */
using WelroFen.DataAccess;
using WelroFen.Repository.Base;
using System.Data.Entity;
using System.Data.Entity.Validation;

namespace WelroFen.Repository
{
    public class Filial
    {
        public string COD_FILIAL { get; set; }
        public string FILIAL { get; set; }
    }
}
