/*
 * Entity Framework 6 context exposing entity sets as DbSets, plus two stored-procedure imports and
 * three composable functions. The model comes from mapping metadata in the connection string,
 * never from Code First, because OnModelCreating throws. The procedure wrappers run at once and
 * return a one-pass ObjectResult, while the function wrappers build deferred queries that LINQ can
 * extend. Each of the five wrappers turns a null argument into a typed null parameter, so every
 * call sends its full parameter list.
 */
namespace WelroFen.DataAccess;

using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;
using System.Linq;

public class WelroFenDBEntities : DbContext
{
    /// <summary>
    /// Reads the connection string named WelroFenDBEntities from the application config. It must be
    /// an EDMX-style entity connection string, since model building by convention is blocked below.
    /// </summary>
    public WelroFenDBEntities()
        : base("name=WelroFenDBEntities")
    {
    }

    /// <summary>
    /// Passes the string to DbContext, which takes either "name=..." for a config entry or a full
    /// connection string. Either way it must carry model metadata, because OnModelCreating rejects
    /// Code First.
    /// </summary>
    public WelroFenDBEntities(string nameOrConnectionString)
        : base(nameOrConnectionString)
    {
    }

    /// <summary>
    /// EF calls this only when it would build the model from the classes. Throwing here turns a
    /// connection string without model metadata into an UnintentionalCodeFirstException on first
    /// use.
    /// </summary>
    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
        throw new UnintentionalCodeFirstException();
    }

    /// <summary>
    /// The sets are virtual, so a derived context or test double can override them; none of the
    /// LOJA_CONECTOR_PEDIDO_* child classes has a set here either.
    /// </summary>
    public virtual DbSet<LOJA_PEDIDO_PRODUTO> LOJA_PEDIDO_PRODUTO { get; set; }
    public virtual DbSet<PARAMETROS_LOJA> PARAMETROS_LOJA { get; set; }
    public virtual DbSet<FILIAIS> FILIAIS { get; set; }
    public virtual DbSet<CADASTRO_CLI_FOR> CADASTRO_CLI_FOR { get; set; }
    public virtual DbSet<PRODUTOS_BARRA> PRODUTOS_BARRA { get; set; }
    public virtual DbSet<CLIENTES_VAREJO> CLIENTES_VAREJO { get; set; }
    public virtual DbSet<LOJA_PEDIDO> LOJA_PEDIDO { get; set; }
    public virtual DbSet<PARAMETROS> PARAMETROS { get; set; }
    public virtual DbSet<LOJAS_VAREJO> LOJAS_VAREJO { get; set; }
    public virtual DbSet<PRODUTOS> PRODUTOS { get; set; }
    public virtual DbSet<OMS_CHANGE_TRACKING> OMS_CHANGE_TRACKING { get; set; }
    public virtual DbSet<LOJA_PEDIDO_ENTRADA> LOJA_PEDIDO_ENTRADA { get; set; }
    public virtual DbSet<LOJA_PEDIDO_VENDA> LOJA_PEDIDO_VENDA { get; set; }
    public virtual DbSet<LOJA_VENDA_PARCELAS> LOJA_VENDA_PARCELAS { get; set; }
    public virtual DbSet<PRODUTO_CORES> PRODUTO_CORES { get; set; }
    public virtual DbSet<LOJA_PEDIDO_ENTREGA> LOJA_PEDIDO_ENTREGA { get; set; }
    public virtual DbSet<ADMINISTRADORAS_CARTAO> ADMINISTRADORAS_CARTAO { get; set; }
    public virtual DbSet<LOJA_VENDA_PARCELA_SHOWROOMING> LOJA_VENDA_PARCELA_SHOWROOMING { get; set; }
    public virtual DbSet<LCF_LX_MUNICIPIO> LCF_LX_MUNICIPIO { get; set; }
    public virtual DbSet<LOJA_PEDIDO_PGTO> LOJA_PEDIDO_PGTO { get; set; }
    public virtual DbSet<LOJA_PEDIDO_PARCELA_FISCAL> LOJA_PEDIDO_PARCELA_FISCAL { get; set; }
    public virtual DbSet<LOJA_PEDIDO_VENDEDOR> LOJA_PEDIDO_VENDEDOR { get; set; }
    public virtual DbSet<LOJA_VENDA_SHOWROOMER> LOJA_VENDA_SHOWROOMER { get; set; }
    public virtual DbSet<LOJA_OMS_LOG> LOJA_OMS_LOG { get; set; }
    public virtual DbSet<W_OMS_LOJA_VENDA> W_OMS_LOJA_VENDA { get; set; }
    public virtual DbSet<LOJA_VENDA> LOJA_VENDA { get; set; }
    public virtual DbSet<LOG_PEDIDO_OMS> LOG_PEDIDO_OMS { get; set; }
    public virtual DbSet<LOJA_PEDIDO_ENTREGA_LISTA> LOJA_PEDIDO_ENTREGA_LISTA { get; set; }
    public virtual DbSet<CLIENTE_VAR_ENDERECOS> CLIENTE_VAR_ENDERECOS { get; set; }
    public virtual DbSet<LOJA_VENDEDORES> LOJA_VENDEDORES { get; set; }
    public virtual DbSet<W_OMS_PEDIDO> W_OMS_PEDIDO { get; set; }

    /// <summary>
    /// Calls the LX_LJ_INFO_PRODUTO function import. The name string and each ObjectParameter name
    /// must match the import in the model, or ExecuteFunction fails at run time.
    /// </summary>
    public virtual ObjectResult<LX_LJ_INFO_PRODUTO_Result> LX_LJ_INFO_PRODUTO(string cODIGO_BARRA, string cODIGO_TAB_PRECO, string fILIAL, Nullable<bool> pESQUISA_FOTO)
    {
        // A null argument becomes a parameter with only a type, sent as a database null. For
        // example, LX_LJ_INFO_PRODUTO("123", null, "X", null) sends CODIGO_TAB_PRECO as a null
        // string and PESQUISA_FOTO as a null bool, so all four parameters are still present.
        var cODIGO_BARRAParameter = cODIGO_BARRA != null ?
            new ObjectParameter("CODIGO_BARRA", cODIGO_BARRA) :
            new ObjectParameter("CODIGO_BARRA", typeof(string));

        var cODIGO_TAB_PRECOParameter = cODIGO_TAB_PRECO != null ?
            new ObjectParameter("CODIGO_TAB_PRECO", cODIGO_TAB_PRECO) :
            new ObjectParameter("CODIGO_TAB_PRECO", typeof(string));

        var fILIALParameter = fILIAL != null ?
            new ObjectParameter("FILIAL", fILIAL) :
            new ObjectParameter("FILIAL", typeof(string));

        // For Nullable<bool> the test is HasValue, and the typed fallback uses typeof(bool), the
        // underlying type.
        var pESQUISA_FOTOParameter = pESQUISA_FOTO.HasValue ?
            new ObjectParameter("PESQUISA_FOTO", pESQUISA_FOTO) :
            new ObjectParameter("PESQUISA_FOTO", typeof(bool));

        // ExecuteFunction runs the procedure during this call. The returned ObjectResult streams
        // rows and can be enumerated only once, so callers that need the rows twice have to buffer
        // them, for example with ToList().
        return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<LX_LJ_INFO_PRODUTO_Result>("LX_LJ_INFO_PRODUTO", cODIGO_BARRAParameter, cODIGO_TAB_PRECOParameter, fILIALParameter, pESQUISA_FOTOParameter);
    }

    /// <summary>
    /// Same pattern as LX_LJ_INFO_PRODUTO, with the product code in place of the barcode and a
    /// fifth VALIDA_GTIN flag. Parameters go to ExecuteFunction in the order PRODUTO,
    /// CODIGO_TAB_PRECO, FILIAL, PESQUISA_FOTO, VALIDA_GTIN.
    /// </summary>
    public virtual ObjectResult<LX_LJ_DETALHE_PRODUTO_Result> LX_LJ_DETALHE_PRODUTO(string pRODUTO, string cODIGO_TAB_PRECO, string fILIAL, Nullable<bool> pESQUISA_FOTO, Nullable<bool> vALIDA_GTIN)
    {
        var pRODUTOParameter = pRODUTO != null ?
            new ObjectParameter("PRODUTO", pRODUTO) :
            new ObjectParameter("PRODUTO", typeof(string));

        var cODIGO_TAB_PRECOParameter = cODIGO_TAB_PRECO != null ?
            new ObjectParameter("CODIGO_TAB_PRECO", cODIGO_TAB_PRECO) :
            new ObjectParameter("CODIGO_TAB_PRECO", typeof(string));

        var fILIALParameter = fILIAL != null ?
            new ObjectParameter("FILIAL", fILIAL) :
            new ObjectParameter("FILIAL", typeof(string));

        var pESQUISA_FOTOParameter = pESQUISA_FOTO.HasValue ?
            new ObjectParameter("PESQUISA_FOTO", pESQUISA_FOTO) :
            new ObjectParameter("PESQUISA_FOTO", typeof(bool));

        var vALIDA_GTINParameter = vALIDA_GTIN.HasValue ?
            new ObjectParameter("VALIDA_GTIN", vALIDA_GTIN) :
            new ObjectParameter("VALIDA_GTIN", typeof(bool));

        return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<LX_LJ_DETALHE_PRODUTO_Result>("LX_LJ_DETALHE_PRODUTO", pRODUTOParameter, cODIGO_TAB_PRECOParameter, fILIALParameter, pESQUISA_FOTOParameter, vALIDA_GTINParameter);
    }

    /// <summary>
    /// DbFunction maps this method to FX_OMS_PEDIDO_PGTO in the WelroFenDBEntities namespace. When
    /// the call appears inside a LINQ to Entities query, EF translates it instead of running this
    /// body.
    /// </summary>
    [DbFunction("WelroFenDBEntities", "FX_OMS_PEDIDO_PGTO")]
    public virtual IQueryable<FX_OMS_PEDIDO_PGTO_Result8> FX_OMS_PEDIDO_PGTO(string cODIGO_FILIAL, Nullable<int> pEDIDO)
    {
        var cODIGO_FILIALParameter = cODIGO_FILIAL != null ?
            new ObjectParameter("CODIGO_FILIAL", cODIGO_FILIAL) :
            new ObjectParameter("CODIGO_FILIAL", typeof(string));

        // When pEDIDO has no value, the parameter is typed int with a null value; for example,
        // FX_OMS_PEDIDO_PGTO("X", null) passes PEDIDO as a null int.
        var pEDIDOParameter = pEDIDO.HasValue ?
            new ObjectParameter("PEDIDO", pEDIDO) :
            new ObjectParameter("PEDIDO", typeof(int));

        // CreateQuery builds an Entity SQL query without running it. The @CODIGO_FILIAL and
        // @PEDIDO placeholders bind to the ObjectParameter names, and the query executes only when
        // enumerated, together with any LINQ operators added to it first.
        return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<FX_OMS_PEDIDO_PGTO_Result8>(
            "[WelroFenDBEntities].[FX_OMS_PEDIDO_PGTO](@CODIGO_FILIAL, @PEDIDO)", cODIGO_FILIALParameter, pEDIDOParameter);
    }

    /// <summary>
    /// Same shape and parameters as FX_OMS_PEDIDO_PGTO, targeting FX_OMS_PEDIDO_CREDITO with its
    /// own result type.
    /// </summary>
    [DbFunction("WelroFenDBEntities", "FX_OMS_PEDIDO_CREDITO")]
    public virtual IQueryable<FX_OMS_PEDIDO_CREDITO_Result2> FX_OMS_PEDIDO_CREDITO(string cODIGO_FILIAL, Nullable<int> pEDIDO)
    {
        var cODIGO_FILIALParameter = cODIGO_FILIAL != null ?
            new ObjectParameter("CODIGO_FILIAL", cODIGO_FILIAL) :
            new ObjectParameter("CODIGO_FILIAL", typeof(string));

        var pEDIDOParameter = pEDIDO.HasValue ?
            new ObjectParameter("PEDIDO", pEDIDO) :
            new ObjectParameter("PEDIDO", typeof(int));

        return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<FX_OMS_PEDIDO_CREDITO_Result2>(
            "[WelroFenDBEntities].[FX_OMS_PEDIDO_CREDITO](@CODIGO_FILIAL, @PEDIDO)", cODIGO_FILIALParameter, pEDIDOParameter);
    }

    /// <summary>
    /// Same composable pattern, but the second argument is the string TICKET rather than an int
    /// order number, so both parameters fall back to typed null strings.
    /// </summary>
    [DbFunction("WelroFenDBEntities", "FX_OMS_NF_EXCEPTION")]
    public virtual IQueryable<FX_OMS_NF_EXCEPTION_Result> FX_OMS_NF_EXCEPTION(string cODIGO_FILIAL, string tICKET)
    {
        var cODIGO_FILIALParameter = cODIGO_FILIAL != null ?
            new ObjectParameter("CODIGO_FILIAL", cODIGO_FILIAL) :
            new ObjectParameter("CODIGO_FILIAL", typeof(string));

        var tICKETParameter = tICKET != null ?
            new ObjectParameter("TICKET", tICKET) :
            new ObjectParameter("TICKET", typeof(string));

        // The Entity SQL text and the DbFunction attribute must name the same container and
        // function. Renaming one without the other breaks either direct calls or calls inside LINQ
        // queries.
        return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<FX_OMS_NF_EXCEPTION_Result>(
            "[WelroFenDBEntities].[FX_OMS_NF_EXCEPTION](@CODIGO_FILIAL, @TICKET)", cODIGO_FILIALParameter, tICKETParameter);
    }
}
