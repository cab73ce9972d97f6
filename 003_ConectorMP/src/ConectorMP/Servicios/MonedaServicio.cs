/*
 * Loads the currency catalogue from SQL Server with ADO.NET, using the server, instance, database
 * and SQL credentials in Parametros. GetMonedas builds the connection string, runs the single
 * query from GetQuery and maps each row to a MonedaDto. ClienteServicio and EmpresaServicio call
 * it to translate currency keys and ids.
 */
using ConectorMP.Modelos;
using ConectorMP.Modelos.Moneda;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ConectorMP.Servicios
{
    public class MonedaServicio
    {
        private Parametros ParametrosConexion { get; set; }
        public MonedaServicio(Parametros oParametrosConexion)
        {
            ParametrosConexion = oParametrosConexion;
        }

        /// <summary>
        /// Rows map by column position: column 0 is unboxed as int, so CIDMONEDA must arrive as a
        /// 32-bit integer, and columns 1 and 2 become strings. Any failure, including opening the
        /// connection, is replaced by one fixed-message exception that does not carry the original
        /// error.
        /// </summary>
        public List<MonedaDto> GetMonedas()
        {
            var lista = new List<MonedaDto>();
            try
            {
                // Creamos nuestra connexion
                using (var connection = new SqlConnection(CrearConnectionString(ParametrosConexion)))
                {
                    connection.Open();

                    // Creamos nuestro comando con la query para
                    // consultar los datos de la tabla
                    using (var command = new SqlCommand(GetQuery("GET"),
                                                         connection))
                    {
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Leemos todos los valores de la fila
                                object[] values = new object[dr.FieldCount];
                                dr.GetValues(values);
                                lista.Add(new MonedaDto()
                                {
                                    Id = (int)values[0],
                                    Nombre = values[1].ToString(),
                                    ClaveSat = values[2].ToString(),
                                }) ;
                            }
                        }
                    }
                    connection.Close();
                }
                    
            }
            // Capturamos cualquier error de SQL Server
            catch (Exception)
            {
                throw new Exception("Error obtener el listado de monedas CONTPAQi Comercial Premium");
            }
            return lista;

        }
        /// <summary>
        /// The dictionary is rebuilt on each call and the key is upper-cased, so "get" also works,
        /// while an unknown key throws KeyNotFoundException. The prepended isolation level plus
        /// NOLOCK lets the read see uncommitted rows.
        /// </summary>
        private string GetQuery(string key)
        {
            var consultas = new Dictionary<string, string>
            {
                {"GET","SELECT CIDMONEDA, CNOMBREMONEDA, CCLAVESAT FROM admMonedas WITH (NOLOCK)"}
            };
            return "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " + consultas[key.ToUpper()];
        }
        /// <summary>
        /// Uses SQL Server authentication. Data Source appends a backslash and the instance only
        /// when InstanciaSQL is set, so SRV with INST gives SRV\INST.
        /// </summary>
        private string CrearConnectionString(Parametros oParametros)
        {
            return $"Password = {oParametros.PasswordSQL}; " +
                $"Persist Security Info = True; User ID = {oParametros.UsuarioSQL}; " +
                $"Initial Catalog = {oParametros.BDD}; " +
                $"Data Source = {oParametros.ServidorSQL + (string.IsNullOrEmpty(oParametros.InstanciaSQL) ? "" : "\\" + oParametros.InstanciaSQL)}";
        }
    }
}
