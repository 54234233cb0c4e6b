using System;

namespace WelroFen.Manager.Model
{
    /// <summary>
    /// One company's database connection, held as plain fields.
    /// </summary>
    public class Empresa
    {
        public Enumerators.TypeAction Action { get; set; }
        public Int32 IdEmpresa { get; set; }
        public String EmpresaName { get; set; }
        public Boolean WindowsAuthentication { get; set; }
        public String ServerDb { get; set; }
        public String UserDb { get; set; }
        public String PwdUserDb { get; set; }
        public String DatabaseName { get; set; }

        public Empresa()
        {
            Action = Enumerators.TypeAction.None;
            IdEmpresa = 0;
            EmpresaName = "";
            WindowsAuthentication = false;
            ServerDb = "";
            UserDb = "";
            PwdUserDb = "";
            DatabaseName = "";

        }

        /// <summary>
        /// Builds an Entity Framework connection string for the WelroFenDB model; the application
        /// name differs between the two authentication modes.
        /// </summary>
        public string StringConexao()
        {
            string strConn = string.Empty;

            if (WindowsAuthentication)
            {
                strConn = string.Format(
                    @"metadata=res://*/WelroFenDB.csdl|res://*/WelroFenDB.ssdl|res://*/WelroFenDB.msl;provider=System.Data.SqlClient;provider connection string=""data source={0}; initial catalog={1}; integrated security=True; MultipleActiveResultSets=True; application name={2}""",
                    this.ServerDb, this.DatabaseName, "Beltaro.OMS.Instance");
            }
            else
            {
                strConn = string.Format(
                    @"metadata=res://*/WelroFenDB.csdl|res://*/WelroFenDB.ssdl|res://*/WelroFenDB.msl;provider=System.Data.SqlClient;provider connection string=""data source={0}; initial catalog={1}; User Id={2}; Password={3}; MultipleActiveResultSets=True; application name={4}""",
                    this.ServerDb, this.DatabaseName, this.UserDb, this.PwdUserDb, "WelroFen.Manager");
            }

            return strConn;
        }
    }
}
