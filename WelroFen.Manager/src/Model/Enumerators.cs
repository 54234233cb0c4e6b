namespace WelroFen.Manager.Model
{
    /// <summary>
    /// Classe de enumeradores para uso no software
    /// </summary>
    public class Enumerators
    {
        public Enumerators()
        {
        }

        /// <summary>
        /// Marks what the editor should do with a record; new records start as None.
        /// </summary>
        public enum TypeAction
        {
            None,
            New,
            Edit,
            Delete
        }

        /// <summary>
        /// Direction of a sync run; Both means upload and download.
        /// </summary>
        public enum TypeProcess
        {
            None,
            Upload,
            Download,
            Both
        }

        public enum TypeAccountService
        {
            None,
            User,
            LocalSystemAccount
        }

        /// <summary>
        /// Service state, in the order not installed, stopped, running.
        /// </summary>
        public enum StatusInstance
        {
            NaoInstalado,
            Parado,
            Executando
        }
    }
}
