/*
 * Plain data holder with five string properties and no behaviour, so each property stays null
 * until it is assigned.
 */
namespace VelviTix.Core.ViewModels
{
    public class Cadcep
    {
        public string NOME_LOG { get; set; }
        public string LOCAL_LOG { get; set; }
        public string BAIRRO_1_LOG { get; set; }
        public string UF_LOG { get; set; }
        public string TIPO_LOG { get; set; }

    }
}
