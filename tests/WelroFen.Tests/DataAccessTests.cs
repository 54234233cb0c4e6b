using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using WelroFen.DataAccess;
using Xunit;

namespace WelroFen.Tests
{
    public class DataAccessTests
    {
        private const string Connection = "metadata=res://*/WelroFenDB.csdl|res://*/WelroFenDB.ssdl|res://*/WelroFenDB.msl;provider=System.Data.SqlClient;provider connection string=\"Data Source=127.0.0.1;Initial Catalog=WELROFEN;User ID=sa;Password=x;Connect Timeout=1\"";

        [Fact]
        public void EntityQueryTurnsIntoSqlOnTheMappedTable()
        {
            using (var context = new WelroFenDBEntities(Connection))
            {
                var sql = context.LOJA_PEDIDO_PRODUTO.Where(x => x.PEDIDO == 7 && x.INDICA_ENTREGA_FUTURA).ToString();

                Assert.Contains("FROM [dbo].[LOJA_PEDIDO_PRODUTO]", sql);
                Assert.Contains("[Extent1].[INDICA_ENTREGA_FUTURA]", sql);
                Assert.Contains("[Extent1].[SEQ_ENTREGA]", sql);
            }
        }

        [Fact]
        public void FunctionImportTurnsIntoSqlOnTheStoreFunction()
        {
            using (var context = new WelroFenDBEntities(Connection))
            {
                var sql = ((ObjectQuery)context.FX_OMS_PEDIDO_PGTO("000001", 10).Where(p => p.installments > 1)).ToTraceString();

                Assert.Contains("[dbo].[FX_OMS_PEDIDO_PGTO](@CODIGO_FILIAL, @PEDIDO)", sql);
                Assert.Contains("[installments]", sql);
            }
        }

        [Fact]
        public void StoreFunctionCalledByNameTurnsIntoSql()
        {
            using (var context = new WelroFenDBEntities(Connection))
            {
                var sql = ((IObjectContextAdapter)context).ObjectContext.CreateQuery<string>("WelroFenDB.Store.FX_PARAMETRO_LOJA(@PARAMETRO, @CODIGO_FILIAL)",
                    new ObjectParameter("PARAMETRO", "CODIGO_TAB_PRECO"), new ObjectParameter("CODIGO_FILIAL", "000001")).ToTraceString();

                Assert.Contains("[dbo].[FX_PARAMETRO_LOJA](@PARAMETRO, @CODIGO_FILIAL)", sql);
            }
        }
    }
}
