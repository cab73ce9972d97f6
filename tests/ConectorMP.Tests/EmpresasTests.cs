using System;
using System.Collections.Generic;
using System.IO;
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
        public void BotonEmpresa_ListaLasEmpresasYLaElegidaDaNombreRutaYBaseDeDatos()
        {
            var parametros = Empresa.Nueva("adPRUEBALISTA");
            var ruta = parametros.DirectorioEmpresa;
            var empresas = new List<Modelos.Genericos.ListaEmpresas>();
            var reloj = new Timer { Interval = 300 };
            reloj.Tick += (s, e) =>
            {
                var lista = Application.OpenForms.OfType<ListaEmpresas>().FirstOrDefault();
                if (lista == null) return;
                reloj.Stop();
                var caja = lista.Controls.OfType<ListBox>().Single();
                empresas.AddRange(caja.Items.Cast<Modelos.Genericos.ListaEmpresas>());
                caja.SelectedIndex = 1;
                lista.Controls.OfType<Button>().Single(b => b.Name == "btnSeleccionar").PerformClick();
            };
            try
            {
                using (var ventana = new CapaVista.ConfigComercial(parametros))
                {
                    ventana.Show();
                    reloj.Start();
                    ventana.Controls.OfType<Button>().Single(b => b.Name == "btnEmpresa").PerformClick();
                }
            }
            finally { Empresa.Quita(ruta); }

            Assert.Equal(new[] { "Empresa Demo", "Empresa Demo Dos" }, empresas.Take(2).Select(e => e.NombreEmpresa));
            Assert.Contains(empresas, e => e.NombreEmpresa == "Pruebas" && e.RutaEmpresa == ruta);
            Assert.Equal(new[] { "Empresa Demo Dos", Empresa.DirectorioBase + "/adDEMO2", "adDEMO2" },
                new[] { parametros.NombreEmpresa, parametros.DirectorioEmpresa, parametros.BDD });
        }

        [Fact]
        public void ListaEmpresas_SinEmpresasQuedaVacia()
        {
            var clave = Registry.LocalMachine.OpenSubKey(Clave, true);
            var directorio = clave.GetValue("DirectorioBase");
            var actual = Directory.GetCurrentDirectory();
            var vacio = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SinEmpresas")).FullName;
            clave.SetValue("DirectorioBase", vacio);
            try
            {
                using (var lista = new ListaEmpresas(new Parametros()))
                    Assert.Empty(lista.Controls.OfType<ListBox>().Single().Items);
            }
            finally
            {
                clave.SetValue("DirectorioBase", directorio);
                Directory.SetCurrentDirectory(actual);
                Directory.Delete(vacio, true);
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
