/*
 * Shows a borderless, top-most dialog that lists the companies reported by the SDK and lets the
 * user pick one. The constructor stores the parameters, builds the controls and fills the list
 * right away, so the SDK is opened and closed while the form is being constructed. Choosing a
 * company writes "name|path" into the public field empresa and closes the form. Closing through
 * the picture box leaves empresa unset.
 */
using ConectorMP.Datos;
using ConectorMP.Modelos;
using ConectorMP.Modelos.Genericos;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;


namespace ConectorMP
{
    public class ListaEmpresas : Form
    {
        /// <summary>
        /// Set only by btnSeleccionar_Click; it stays null when the dialog is closed any other way.
        /// </summary>
        public string empresa;

        private IContainer components;
        private Panel panel2;
        private Label lblLista;
        private ListBox lstEmpresas;
        private Button btnSeleccionar;
        private PictureBox btnCerrarListaEmpresa;

        Parametros oParametros;

        public ListaEmpresas(Parametros Parametros)
        {
            oParametros = Parametros;
            InitializeComponent();
            LlenaEmpresas();
        }


        public void LlenaEmpresas()
        {

            StringBuilder Nombre = new StringBuilder(256);
            StringBuilder Ruta = new StringBuilder(256);
            int PosEmp = 0;

            List<Modelos.Genericos.ListaEmpresas> oListaEmpresas = new List<Modelos.Genericos.ListaEmpresas>();
            int lError = 0;
            string Mensaje = Principal.InicializaSDK(oParametros);
            if (Mensaje == "")
            {
                // The SDK returns 0 while it is positioned on a company. The same StringBuilders
                // are reused on each call, so ToString copies each name and path out before the
                // next call overwrites them.
                lError = SDK_Comercial.fPosPrimerEmpresa(ref PosEmp, Nombre, Ruta);

                while (lError == 0)
                {
                    oListaEmpresas.Add(new Modelos.Genericos.ListaEmpresas
                    {
                        NombreEmpresa = Nombre.ToString(),
                        RutaEmpresa = Ruta.ToString()
                    });
                    lError = SDK_Comercial.fPosSiguienteEmpresa(ref PosEmp, Nombre, Ruta);
                }

                // Reached only when initialization succeeded. Binding the list afterwards works
                // because the list holds plain strings copied from the SDK.
                SDK_Comercial.fTerminaSDK();
                lstEmpresas.DataSource = oListaEmpresas;
                lstEmpresas.DisplayMember = "NombreEmpresa";
                lstEmpresas.ValueMember = "RutaEmpresa";
                // Preselecting the first item means Seleccionar has a value to read at once. With
                // no companies nothing is selected, and a click gives "|".
                if (oListaEmpresas.Count > 0)
                    lstEmpresas.SelectedIndex = 0;
            }
            else
            {
                // The list stays unbound here, and fTerminaSDK is not called.
                MessageBox.Show("Error " + Mensaje);
            }

        }

        private void btnSeleccionar_Click(object sender, EventArgs e)
        {
            // For example, display text "Demo" with value "X" gives "Demo|X".
            empresa = lstEmpresas.Text + "|" + lstEmpresas.SelectedValue;
            this.Close();
        }

        private void btnCerrarListaEmpresa_Click(object sender, EventArgs e)
        {
            this.Close();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListaEmpresas));
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblLista = new System.Windows.Forms.Label();
            this.lstEmpresas = new System.Windows.Forms.ListBox();
            this.btnSeleccionar = new System.Windows.Forms.Button();
            this.btnCerrarListaEmpresa = new System.Windows.Forms.PictureBox();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnCerrarListaEmpresa)).BeginInit();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(35)))), ((int)(((byte)(35)))));
            this.panel2.Controls.Add(this.btnCerrarListaEmpresa);
            this.panel2.Controls.Add(this.lblLista);
            this.panel2.Location = new System.Drawing.Point(2, 2);
            this.panel2.Margin = new System.Windows.Forms.Padding(1);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(296, 70);
            this.panel2.TabIndex = 185;
            // 
            // lblLista
            // 
            this.lblLista.AutoSize = true;
            this.lblLista.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLista.ForeColor = System.Drawing.Color.White;
            this.lblLista.Location = new System.Drawing.Point(11, 27);
            this.lblLista.Margin = new System.Windows.Forms.Padding(2, 0, 4, 0);
            this.lblLista.Name = "lblLista";
            this.lblLista.Size = new System.Drawing.Size(170, 16);
            this.lblLista.TabIndex = 0;
            this.lblLista.Text = "Lista de Empresas";
            // 
            // lstEmpresas
            // 
            this.lstEmpresas.FormattingEnabled = true;
            this.lstEmpresas.ItemHeight = 16;
            this.lstEmpresas.Location = new System.Drawing.Point(20, 98);
            this.lstEmpresas.Name = "lstEmpresas";
            this.lstEmpresas.Size = new System.Drawing.Size(256, 228);
            this.lstEmpresas.TabIndex = 186;
            // 
            // btnSeleccionar
            // 
            this.btnSeleccionar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(169)))), ((int)(((byte)(195)))));
            this.btnSeleccionar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSeleccionar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSeleccionar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSeleccionar.ForeColor = System.Drawing.Color.White;
            this.btnSeleccionar.Location = new System.Drawing.Point(515, 327);
            this.btnSeleccionar.Margin = new System.Windows.Forms.Padding(2);
            this.btnSeleccionar.Name = "btnSeleccionar";
            this.btnSeleccionar.Size = new System.Drawing.Size(77, 31);
            this.btnSeleccionar.TabIndex = 187;
            this.btnSeleccionar.Text = "Seleccionar";
            this.btnSeleccionar.UseVisualStyleBackColor = false;
            this.btnSeleccionar.Click += new System.EventHandler(this.btnSeleccionar_Click);
            // 
            // btnCerrarListaEmpresa
            // 
            this.btnCerrarListaEmpresa.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCerrarListaEmpresa.Image = ((System.Drawing.Image)(resources.GetObject("btnCerrarListaEmpresa.Image")));
            this.btnCerrarListaEmpresa.Location = new System.Drawing.Point(262, 12);
            this.btnCerrarListaEmpresa.Margin = new System.Windows.Forms.Padding(4);
            this.btnCerrarListaEmpresa.Name = "btnCerrarListaEmpresa";
            this.btnCerrarListaEmpresa.Size = new System.Drawing.Size(33, 35);
            this.btnCerrarListaEmpresa.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.btnCerrarListaEmpresa.TabIndex = 131;
            this.btnCerrarListaEmpresa.TabStop = false;
            this.btnCerrarListaEmpresa.Click += new System.EventHandler(this.btnCerrarListaEmpresa_Click);
            // 
            // ListaEmpresas
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 367);
            this.Controls.Add(this.btnSeleccionar);
            this.Controls.Add(this.lstEmpresas);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.KeyPreview = true;
            this.Name = "ListaEmpresas";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnCerrarListaEmpresa)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
