using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WelroFen.Manager.Model;
using WelroFen.Manager.Utils;

namespace WelroFen.Manager
{
    public class MainWindow : Form
    {
        private readonly ManagerParameters parameters = new ManagerParameters();
        private readonly ControlWindowsService service = new ControlWindowsService();
        private readonly TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 70 };
        private readonly TextBox serviceName = new TextBox(), serviceAccount = new TextBox(), timeProcess = new TextBox(), userDb = new TextBox(), pwdDb = new TextBox { UseSystemPasswordChar = true }, codigoLojaOMS = new TextBox(), codigoTerminal = new TextBox();
        private readonly CheckBox windowsAuthentication = new CheckBox();
        private readonly ComboBox serverDb = new ComboBox(), databaseDb = new ComboBox(), branch = new ComboBox(), tipoCliente = new ComboBox();
        private readonly Label status = new Label();

        public MainWindow()
        {
            Text = "WelroFen Manager";
            ClientSize = new System.Drawing.Size(520, 480);
            parameters._Path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ManagerParameters._AppDirectory), ManagerParameters.AppSettings["directoryService"]));
            AddField("Nome do serviço", serviceName);
            AddField("Conta do serviço", serviceAccount);
            AddField("Intervalo (timeProcess)", timeProcess);
            AddField("Servidor", serverDb);
            AddField("Autenticação Windows", windowsAuthentication);
            AddField("Usuário", userDb);
            AddField("Senha", pwdDb);
            AddField("Banco de dados", databaseDb);
            AddField("Filial", branch);
            AddField("Tipo de cliente", tipoCliente);
            AddField("Código loja OMS", codigoLojaOMS);
            AddField("Código terminal", codigoTerminal);
            AddField("Status do serviço", status);
            AddButton("Carregar", (s, e) => LoadFields());
            AddButton("Salvar", (s, e) => Run(() => { ReadFields(); parameters.SetParametersSettings(); MessageBox.Show("Configurações salvas.", "Atenção"); }));
            AddButton("Servidores", (s, e) => Fill(serverDb, (o, w) => w.Result = parameters.GetListServerDB()));
            AddButton("Bancos", (s, e) => Fill(databaseDb, (o, w) => w.Result = parameters.GetListDatabaseDB((Dictionary<int, string>)w.Arguments[0]), Connection()));
            AddButton("Bancos loja", (s, e) => Fill(databaseDb, (o, w) => w.Result = parameters.GetListLojaDB((Dictionary<int, string>)w.Arguments[0]), Connection()));
            AddButton("Filiais", (s, e) => Fill(branch, (o, w) => w.Result = parameters.GetBranchs()));
            AddButton("Tipos cliente", (s, e) => Fill(tipoCliente, (o, w) => w.Result = parameters.GetTipoCliente(false)));
            AddButton("Instalar", (s, e) => Run(() => WaitWindow.Show((o, w) => service.InstallService((string)w.Arguments[0], true), "Instalando serviço...", parameters._Path)));
            AddButton("Desinstalar", (s, e) => Run(() => WaitWindow.Show((o, w) => service.InstallService((string)w.Arguments[0], false), "Desinstalando serviço...", parameters._Path)));
            AddButton("Iniciar", (s, e) => Run(service.StartService));
            AddButton("Parar", (s, e) => Run(service.StopService));
            AddButton("Status", (s, e) => Run(() => status.Text = ((Enumerators.StatusInstance)service.GetStatusService()).ToString()));
            Controls.Add(fields);
            Controls.Add(buttons);
            Load += (s, e) => LoadFields();
        }

        private void AddField(string label, Control control)
        {
            control.Dock = DockStyle.Fill;
            fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            fields.Controls.Add(control);
        }

        private void AddButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            buttons.Controls.Add(button);
        }

        private void Run(Action job)
        {
            try
            {
                service.ServiceName = serviceName.Text;
                job();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Fill(ComboBox combo, EventHandler<WaitWindowEventArgs> lookUp, params object[] args)
        {
            Run(() =>
            {
                ReadFields();
                var list = (List<string>)WaitWindow.Show(lookUp, "Consultando...", args);
                combo.Items.Clear();
                combo.Items.AddRange(list.ToArray());
            });
        }

        private Dictionary<int, string> Connection()
        {
            return new Dictionary<int, string> { { 1, windowsAuthentication.Checked.ToString() }, { 2, serverDb.Text }, { 3, userDb.Text }, { 4, pwdDb.Text } };
        }

        private void LoadFields()
        {
            Run(() =>
            {
                parameters._ServiceName = parameters._ServiceAccount = null;
                parameters.GetParameters();
                serviceName.Text = parameters._ServiceName;
                serviceAccount.Text = parameters._ServiceAccount;
                timeProcess.Text = parameters._TimeProcess;
                serverDb.Text = parameters._ServerDb;
                windowsAuthentication.Checked = parameters._WindowsAuthentication;
                userDb.Text = parameters._UserDb;
                pwdDb.Text = parameters._PwdUserDb;
                databaseDb.Text = parameters._DatabaseName;
                branch.Text = parameters._Branch;
                tipoCliente.Text = parameters._TipoCliente;
                codigoLojaOMS.Text = parameters._CodigoLojaOMS;
                codigoTerminal.Text = parameters._CodigoTerminal;
            });
        }

        private void ReadFields()
        {
            parameters._ServiceName = serviceName.Text;
            parameters._ServiceAccount = serviceAccount.Text;
            parameters._TimeProcess = timeProcess.Text;
            parameters._ServerDb = serverDb.Text;
            parameters._WindowsAuthentication = windowsAuthentication.Checked;
            parameters._UserDb = userDb.Text;
            parameters._PwdUserDb = pwdDb.Text;
            parameters._DatabaseName = databaseDb.Text;
            parameters._Branch = branch.Text;
            parameters._CodigoFilial = branch.Text.Split('-')[0].Trim();
            parameters._TipoCliente = tipoCliente.Text;
            parameters._CodigoLojaOMS = codigoLojaOMS.Text;
            parameters._CodigoTerminal = codigoTerminal.Text;
        }
    }
}
