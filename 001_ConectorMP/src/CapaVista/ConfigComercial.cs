using ConectorMP;
using ConectorMP.Datos;
using ConectorMP.Helpers;
using ConectorMP.Modelos;
using Microsoft.Identity.Client;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace CapaVista
{
    /// <summary>
    /// The main window: the company in use, the sign-in to the cloud account and the processing of
    /// the store's orders, again every CantidadIntervaloTiempo minutes while that is set.
    /// </summary>
    public class ConfigComercial : Form
    {
        private IContainer components;
        private Label lblEmpresa;
        private Label lblEstado;
        private Button btnEmpresa;
        private Button btnIniciarSesion;
        private Button btnProcesarConector;
        private Timer tmrProcesar;

        Parametros oParametros;

        public ConfigComercial(Parametros Parametros)
        {
            oParametros = Parametros;
            InitializeComponent();
            MuestraEmpresa();
        }

        private void MuestraEmpresa()
        {
            lblEmpresa.Text = "Empresa: " + oParametros.NombreEmpresa;
        }

        private void ConfigComercial_Load(object sender, EventArgs e)
        {
            float dpi;
            using (var g = CreateGraphics())
                dpi = g.DpiX;
            var pantalla = Screen.PrimaryScreen.Bounds;
            if (pantalla.Width < 1024 || pantalla.Height < 768 || dpi != 96F)
                ExtensionsString.DramelinMenssage(DefaultsProductos.errorSizeResolution, DefaultsProductos.titleWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void btnEmpresa_Click(object sender, EventArgs e)
        {
            using (var lista = new ListaEmpresas(oParametros))
            {
                lista.ShowDialog(this);
                if (lista.empresa == null)
                    return;
                var partes = lista.empresa.Split('|');
                oParametros.NombreEmpresa = partes[0];
                oParametros.DirectorioEmpresa = partes[1];
                // Each company's SQL database is named after its folder, the last part of its path.
                oParametros.BDD = Path.GetFileName(partes[1].TrimEnd('\\', '/'));
            }
            MuestraEmpresa();
        }

        private async void btnIniciarSesion_Click(object sender, EventArgs e)
        {
            btnIniciarSesion.Enabled = false;
            try
            {
                var app = LoginFenreto.PublicClientApp;
                if (app == null)
                    return;
                var resultado = await app.AcquireTokenInteractive(LoginFenreto.ApiScopes)
                    .WithUseEmbeddedWebView(false)
                    .ExecuteAsync();
                lblEstado.Text = "Sesión iniciada: " + resultado.Account.Username;
            }
            catch (Exception ex)
            {
                MessageBox.Show("No fue posible iniciar sesión: " + ex.Message);
            }
            finally
            {
                btnIniciarSesion.Enabled = true;
            }
        }

        private void btnProcesarConector_Click(object sender, EventArgs e)
        {
            btnProcesarConector.Enabled = false;
            int minutos;
            if (int.TryParse(oParametros.CantidadIntervaloTiempo, out minutos) && minutos > 0)
            {
                tmrProcesar.Interval = minutos * 60000;
                tmrProcesar.Start();
            }
            Procesa();
        }

        private void tmrProcesar_Tick(object sender, EventArgs e)
        {
            Procesa();
        }

        /// <summary>
        /// One run with its own process log; the button comes back when Principal asks for it, or
        /// when no interval keeps the connector running.
        /// </summary>
        private void Procesa()
        {
            var bitacoraProceso = Application.StartupPath + "\\Bitacora\\BitacoraProceso " + DateTime.Now.ToString("dd_MM_yyyy_HHmmss") + ".txt";
            var principal = new Principal();
            lblEstado.Text = "Procesando...";
            principal.fLeeDocumentos(oParametros, bitacoraProceso);
            lblEstado.Text = "Último proceso: " + DateTime.Now.ToString("HH:mm:ss");
            if (principal.btnProcesarConectorEnabled)
                tmrProcesar.Stop();
            if (principal.btnProcesarConectorEnabled || !tmrProcesar.Enabled)
                btnProcesarConector.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblEmpresa = new System.Windows.Forms.Label();
            this.lblEstado = new System.Windows.Forms.Label();
            this.btnEmpresa = new System.Windows.Forms.Button();
            this.btnIniciarSesion = new System.Windows.Forms.Button();
            this.btnProcesarConector = new System.Windows.Forms.Button();
            this.tmrProcesar = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblEmpresa
            // 
            this.lblEmpresa.AutoSize = true;
            this.lblEmpresa.Location = new System.Drawing.Point(20, 20);
            this.lblEmpresa.Name = "lblEmpresa";
            this.lblEmpresa.Size = new System.Drawing.Size(300, 16);
            this.lblEmpresa.TabIndex = 0;
            // 
            // btnEmpresa
            // 
            this.btnEmpresa.Location = new System.Drawing.Point(20, 50);
            this.btnEmpresa.Name = "btnEmpresa";
            this.btnEmpresa.Size = new System.Drawing.Size(140, 31);
            this.btnEmpresa.TabIndex = 1;
            this.btnEmpresa.Text = "Empresa";
            this.btnEmpresa.Click += new System.EventHandler(this.btnEmpresa_Click);
            // 
            // btnIniciarSesion
            // 
            this.btnIniciarSesion.Location = new System.Drawing.Point(170, 50);
            this.btnIniciarSesion.Name = "btnIniciarSesion";
            this.btnIniciarSesion.Size = new System.Drawing.Size(140, 31);
            this.btnIniciarSesion.TabIndex = 2;
            this.btnIniciarSesion.Text = "Iniciar sesión";
            this.btnIniciarSesion.Click += new System.EventHandler(this.btnIniciarSesion_Click);
            // 
            // btnProcesarConector
            // 
            this.btnProcesarConector.Location = new System.Drawing.Point(320, 50);
            this.btnProcesarConector.Name = "btnProcesarConector";
            this.btnProcesarConector.Size = new System.Drawing.Size(140, 31);
            this.btnProcesarConector.TabIndex = 3;
            this.btnProcesarConector.Text = "Procesar";
            this.btnProcesarConector.Click += new System.EventHandler(this.btnProcesarConector_Click);
            // 
            // lblEstado
            // 
            this.lblEstado.AutoSize = true;
            this.lblEstado.Location = new System.Drawing.Point(20, 100);
            this.lblEstado.Name = "lblEstado";
            this.lblEstado.Size = new System.Drawing.Size(300, 16);
            this.lblEstado.TabIndex = 4;
            // 
            // tmrProcesar
            // 
            this.tmrProcesar.Tick += new System.EventHandler(this.tmrProcesar_Tick);
            // 
            // ConfigComercial
            // 
            this.ClientSize = new System.Drawing.Size(480, 140);
            this.Controls.Add(this.lblEmpresa);
            this.Controls.Add(this.btnEmpresa);
            this.Controls.Add(this.btnIniciarSesion);
            this.Controls.Add(this.btnProcesarConector);
            this.Controls.Add(this.lblEstado);
            this.Name = "ConfigComercial";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Conector";
            this.Load += new System.EventHandler(this.ConfigComercial_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
