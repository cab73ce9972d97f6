using System;
using System.Linq;
using System.Windows.Forms;
using ConectorMP.Datos;
using ConectorMP.Modelos;
using Microsoft.Win32;
using Xunit;

namespace ConectorMP.Tests
{
    /// <summary>The company list that the main window's company button opens.</summary>
    public class EmpresasTests
    {
        // The key as Principal.InicializaSDK names it: Mono keeps each key name open in its own handle.
        const string Clave = @"SOFTWARE\\Computación en Acción, SA CV\\CONTPAQ I COMERCIAL";

        [Fact]
        public void ListaEmpresas_ListaLasEmpresasYSeleccionarDaNombreYRuta()
        {
            var parametros = Empresa.Nueva("adPRUEBALISTA");
            using (var lista = new ListaEmpresas(parametros))
            {
                lista.Show();
                var caja = lista.Controls.OfType<ListBox>().Single();
                var empresas = caja.Items.Cast<Modelos.Genericos.ListaEmpresas>().ToList();
                Assert.Equal(new[] { "Empresa Demo", "Empresa Demo Dos" }, empresas.Take(2).Select(e => e.NombreEmpresa));
                Assert.Contains(empresas, e => e.NombreEmpresa == "Pruebas" && e.RutaEmpresa == parametros.DirectorioEmpresa);

                caja.SelectedIndex = 1;
                lista.Controls.OfType<Button>().Single(b => b.Name == "btnSeleccionar").PerformClick();
                Assert.Equal("Empresa Demo Dos|" + Empresa.DirectorioBase + "/adDEMO2", lista.empresa);
            }
        }

        [Fact]
        public void InicializaSDK_SinDirectorioBaseDevuelveElTextoDeLaExcepcion()
        {
            var clave = Registry.LocalMachine.OpenSubKey(Clave, true);
            var directorio = clave.GetValue("DirectorioBase");
            clave.DeleteValue("DirectorioBase");
            try
            {
                var mensaje = Principal.InicializaSDK(new Parametros());
                Assert.StartsWith("System.NullReferenceException", mensaje);
            }
            finally
            {
                clave.SetValue("DirectorioBase", directorio);
            }
            Assert.Equal("", Principal.InicializaSDK(new Parametros()));
            SDK_Comercial.fTerminaSDK();
        }
    }
}
