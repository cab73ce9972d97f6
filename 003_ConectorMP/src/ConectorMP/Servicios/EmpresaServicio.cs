/*
 * Builds the price-list currency summary. It reads ten company parameters, one per price list,
 * through the SDK into a shared buffer, then joins the currency ids it found against the catalogue
 * from MonedaServicio. Each result names a list by its position and the currency it uses.
 * GenerarCampos supplies the parameter names and buffer sizes that the read loop indexes by
 * position.
 */
using ConectorMP.Datos;
using ConectorMP.Modelos;
using ConectorMP.Modelos.Empresa;
using ConectorMP.Modelos.Moneda;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ConectorMP.Servicios
{
    public class EmpresaServicio
    {
        private List<ParametrosEmpresa> Parametros { get; set; }
        /// <summary>
        /// valorCampo and lError hold per-read state for ObtenerInformacionListaPrecios.
        /// </summary>
        private StringBuilder valorCampo;
        private int lError;
        private Parametros parametrosConexion;
        private MonedaServicio monedasServicio;
        public EmpresaServicio(Parametros oParametrosConexion)
        {
            parametrosConexion = oParametrosConexion;
            monedasServicio = new MonedaServicio(oParametrosConexion);
        }

        public IEnumerable<ListadoPrecios> ObtenerInformacionListaPrecios()
        {
            Dictionary<int, ParametrosEmpresa> listaCampos = GenerarCampos();
            var numeros = new List<int>();
            int limit = listaCampos.Count;
            List<ListadoPrecios> response = new List<ListadoPrecios>();
            valorCampo = new StringBuilder();
            // Reads stop at the first non-zero SDK code, after rError is called, so numeros holds
            // only the lists read before the failure. A failure on the first read leaves an empty
            // result.
            for (int index = 0; index < limit; index++)
            {
                valorCampo.Clear();
                lError = SDK_Comercial.fLeeDatoParametros(listaCampos[index].Campo.ToString(), valorCampo, listaCampos[index].len);
                if (lError != 0)
                {
                    SDK_Comercial.rError(lError);
                    break;
                }
                numeros.Add(int.Parse(valorCampo.ToString()));
            }
            
            if (numeros.Count != 0)
            {
                // Example: numeros [1, 5, 2] with catalogue ids 1 and 2 gives two entries, at
                // positions 1 and 3; list 2 is dropped because 5 has no match.
                List<MonedaDto> monedas = monedasServicio.GetMonedas();
                // Each list keeps its own position, even when a list before it has no currency.
                response = (from lista in numeros.Select((num, index) => new { num, index })
                            join mon in monedas on lista.num equals mon.Id
                            select new { lista.index, mon })
                              .Select(item => new ListadoPrecios
                              {
                                  IdMoneda = item.mon.Id,
                                  NombreMoneda = item.mon.Nombre,
                                  PosicionListaPrecio = item.index + 1,
                                  NombreListaPrecio = $"Lista Precios {item.index+1}",
                              }).ToList();
            }
            return response;
        }

        /// <summary>
        /// Keys 0 to 9 are the loop indexes, so key n must hold the field for list n + 1. Each read
        /// uses a 30-character buffer.
        /// </summary>
        private Dictionary<int, ParametrosEmpresa> GenerarCampos() =>
            new Dictionary<int, ParametrosEmpresa>
            {
                { 0, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA1", len = 30 } },
                { 1, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA2", len = 30 } },
                { 2, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA3", len = 30 } },
                { 3, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA4", len = 30 } },
                { 4, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA5", len = 30 } },
                { 5, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA6", len = 30 } },
                { 6, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA7", len = 30 } },
                { 7, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA8", len = 30 } },
                { 8, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA9", len = 30 } },
                { 9, new ParametrosEmpresa() { Campo = $"CIDMONEDALISTA10", len = 30 } },
            };
    }
}
