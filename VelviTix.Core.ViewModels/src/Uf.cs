/*
 * Uf wraps an ESTADO array whose entries each hold SIGLA and NOME strings, and the array starts
 * null.
 */
namespace VelviTix.Core.ViewModels
{
    public class Uf
    {
        public ESTADO[] ESTADOS { get; set; }
    }

    public class ESTADO
    {
        public string SIGLA { get; set; }
        public string NOME { get; set; }
    }
}
