/*
 * Plain property class read and written through the LOG_PEDIDO_OMS set of WelroFenDBEntities; it
 * has no behavior, and only the int fields ID and PEDIDO can never be null.
 */
namespace WelroFen.DataAccess;

using System;

public class LOG_PEDIDO_OMS
{
    public int ID { get; set; }
    public int PEDIDO { get; set; }
    public string ENVIO { get; set; }
    public string TIPO_SERVICO { get; set; }
    public string JSON { get; set; }
    public string TIPO_ENVIO { get; set; }
    public string URL { get; set; }
    public string EXCEPTION { get; set; }
    public string MENSAGEM { get; set; }
    public Nullable<System.DateTime> DATA { get; set; }
    public Nullable<System.DateTime> DATA_ULTIMO_PROCESSAMENTO { get; set; }
    public string VERSAO_SERVICO { get; set; }
    public string ORIGEM { get; set; }
    public Nullable<int> CODIGO_ERRO { get; set; }
}
