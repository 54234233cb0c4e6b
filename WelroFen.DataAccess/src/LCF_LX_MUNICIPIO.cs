/*
 * Holds one municipality record. ID_MUNICIPIO and ID_UF are non-nullable ints that read 0 when
 * unset.
 */
namespace WelroFen.DataAccess;

public class LCF_LX_MUNICIPIO
{
    public int ID_MUNICIPIO { get; set; }
    public string DESC_MUNICIPIO { get; set; }
    public string COD_MUNICIPIO_IBGE { get; set; }
    public int ID_UF { get; set; }
}
