/*
 * Loads the units of measure and weight catalogue from SQL Server, using connection details from
 * Parametros. GetUnidadesMedidaPeso opens a connection built by CrearConnectionString, runs the
 * one query that GetQuery knows and turns each row into an UnidadesMedidaPesoDTO. It follows the
 * same connect, query and map steps as MonedaServicio.
 */
using ConectorMP.Modelos;
using ConectorMP.Modelos.Producto;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
namespace ConectorMP.Servicios
{
    public class ProductoServicio
    {
        private Parametros ParametrosConexion { get; set; }
        public ProductoServicio(Parametros oParametrosConexion)
        {
            ParametrosConexion = oParametrosConexion;
        }

        /// <summary>
        /// Columns are mapped by position, so the SELECT order in GetQuery must match: column 0
        /// (CIDUNIDAD) is unboxed as int and columns 1 to 5 become strings. Any exception, whether
        /// from connecting, reading or casting, is replaced by one exception with a fixed message
        /// and no inner error.
        /// </summary>
        public List<UnidadesMedidaPesoDTO> GetUnidadesMedidaPeso()
        {
            var lista = new List<UnidadesMedidaPesoDTO>();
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
                                lista.Add(new UnidadesMedidaPesoDTO()
                                {
                                    Id = (int)values[0],
                                    Nombre = values[1].ToString(),
                                    Abreviatura = values[2].ToString(),
                                    Despliegue = values[3].ToString(),
                                    ClaveInt = values[4].ToString(),
                                    ClaveSat = values[5].ToString(),
                                });
                            }
                        }
                    }
                    connection.Close();
                }
            }
            // Capturamos cualquier error de SQL Server
            catch (Exception)
            {
                throw new Exception("Error obtener el listado de Unidades medida y peso en CONTPAQi Comercial Premium");
            }
            return lista;

        }
        /// <summary>
        /// Upper-cases the key before lookup, so only "GET" in any casing resolves, and other keys
        /// throw KeyNotFoundException. READ UNCOMMITTED together with the NOLOCK hint allows
        /// uncommitted rows to be read.
        /// </summary>
        private string GetQuery(string key)
        {
            var consultas = new Dictionary<string, string>
            {
                {"GET","SELECT CIDUNIDAD, CNOMBREUNIDAD,CABREVIATURA,CDESPLIEGUE,CCLAVEINT,CCLAVESAT FROM admUnidadesMedidaPeso WITH (NOLOCK)"}
            };
            return "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " + consultas[key.ToUpper()];
        }
        /// <summary>
        /// Builds a SQL-authentication string. The instance name is appended after a backslash only
        /// when InstanciaSQL is not null or empty, so SRV plus INST gives SRV\INST.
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
