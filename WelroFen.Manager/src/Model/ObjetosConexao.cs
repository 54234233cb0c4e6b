using System;

namespace WelroFen.Manager.Model
{
    /// <summary>
    /// Names an object context and the assembly that holds it.
    /// </summary>
    public class ObjetosConexao
    {
        public String ObjectContext { get; set; }
        public String AssemblyName { get; set; }

    }
}
