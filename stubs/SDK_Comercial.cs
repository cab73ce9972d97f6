// Stand-in for the accounting system's SDK (a native Windows DLL that can't run here). It holds only
// the members the program calls and does their work on the company database: one SQLite file,
// empresa.db, in each company's folder, the same file the SQL Server stand-in (stubs/tds_server.py)
// serves. The companies of the installation are the folders below DirectorioBase that hold one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

public static class SDK_Comercial
{
    public const string ArchivoEmpresa = "empresa.db";

    public struct tDocumento
    {
        public string aCodConcepto;
        public string aCodigoCteProv;
        public string aReferencia;
        public int aNumMoneda;
        public string aFecha;
    }

    public struct tMovimiento
    {
        public string aCodProdSer;
        public string aCodAlmacen;
        public double aUnidades;
        public double aPrecio;
    }

    public struct tClientesProv
    {
        public string cCodigoCliente;
        public string cRFC;
        public string cRazonSocial;
        public string cFechaAlta;
        public int cTipoCliente;
        public string cNombreMoneda;
    }

    public struct tProducto
    {
        public string cCodigoProducto;
        public string cNombreProducto;
        public int cTipoProducto;
        public string cFechaAltaProducto;
        public int cStatusProducto;
        public double cPrecio1;
    }

    public enum MensajesError
    {
        ExitoTimbrado = 0,
        AltaCliente = 99999,
        ModificarCliente = 99999,
        AltaArticulo = 99999,
        DireccionIncompleta = 99999,
        ErrorConexionDatos = 99999
    }

    public enum TipoProveedorCliente { Cliente = 1 }
    public enum TipoDocumentoFisico { Seleccion1 = 1 }
    public enum MonedasENTERO { MonedaNacional = 1 }
    public enum enteroFijoLongitudes { Longitud2 = 2 }
    public enum idctipocatalogo { ClienteProveedor = 1 }
    public enum tipoProducto { tipoProductoProducto = 1 }
    public enum statusProducto { statusProductoActivo = 1 }
    public enum FormatoEntrega { Xml = 0 }

    public static int lError;

    // Error codes of this stand-in; 130212 is the SDK's own code that Principal tests for.
    const int ErrEmpresa = 1, ErrNoEncontrado = 2, ErrCampo = 3, ErrDuplicado = 4, ErrEdicion = 5,
        ErrConcepto = 6, ErrCliente = 7, ErrProducto = 8, ErrAlmacen = 9, ErrMoneda = 10,
        ErrLicencia = 11, ErrRFC = 12, ErrSinMovimientos = 13, ErrFinLista = 14, ErrSistema = 15,
        ErrBaseDatos = 16, ErrNoTimbrado = 17, ErrSesion = 18, ErrOtraMoneda = 130212;

    static readonly Dictionary<int, string> Mensajes = new Dictionary<int, string>
    {
        { ErrEmpresa, "No se pudo abrir la empresa" }, { ErrNoEncontrado, "El registro no existe" },
        { ErrCampo, "El campo no existe" }, { ErrDuplicado, "El código ya existe" },
        { ErrEdicion, "No hay un registro en edición" }, { ErrConcepto, "El concepto no existe" },
        { ErrCliente, "El cliente no existe" }, { ErrProducto, "El producto no existe" },
        { ErrAlmacen, "El almacén no existe" }, { ErrMoneda, "La moneda no existe" },
        { ErrLicencia, "No hay una licencia válida" }, { ErrRFC, "El RFC del receptor no es válido" },
        { ErrSinMovimientos, "El documento no tiene movimientos" }, { ErrFinLista, "No hay más empresas" },
        { ErrSistema, "Sistema no reconocido" }, { ErrBaseDatos, "Error en la base de datos" },
        { ErrNoTimbrado, "El documento no está timbrado" }, { ErrSesion, "No se ha iniciado la sesión del SDK" },
        { ErrOtraMoneda, "El cliente ya tiene documentos en otra moneda extranjera" },
    };

    static string directorioBase, directorioEmpresa, ultimoError = "";
    static SqliteConnection conexion;

    /// <summary>The record each catalogue stands on, and the values set on it while in edition.</summary>
    class Registro
    {
        public readonly string Tabla, Llave;
        public long Id;
        public bool Insertando, Editando;
        public Dictionary<string, object> Valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public Registro(string tabla, string llave) { Tabla = tabla; Llave = llave; }
    }

    static readonly Registro cliente = new Registro("admClientes", "CIDCLIENTEPROVEEDOR");
    static readonly Registro direccion = new Registro("admDomicilios", "CIDDIRECCION");
    static readonly Registro producto = new Registro("admProductos", "CIDPRODUCTO");
    static readonly Registro documento = new Registro("admDocumentos", "CIDDOCUMENTO");
    static readonly Registro movimiento = new Registro("admMovimientos", "CIDMOVIMIENTO");

    #region Sesión y empresas
    public static void fInicioSesionSDK(string usuario, string password) { }

    public static void fInicioSesionSDKCONTPAQi(string usuario, string password) { }

    public static int fSetNombrePAQ(string sistema)
    {
        if (sistema != "CONTPAQ I COMERCIAL") return ErrSistema;
        directorioBase = Directory.GetCurrentDirectory();
        return 0;
    }

    public static void fTerminaSDK() { fCierraEmpresa(); directorioBase = null; }

    public static int fInicializaLicenseInfo(int sistema) { return ErrLicencia; }

    static string[] Empresas()
    {
        if (directorioBase == null) return new string[0];
        return Directory.GetDirectories(directorioBase).Where(d => File.Exists(Path.Combine(d, ArchivoEmpresa)))
            .OrderBy(d => d, StringComparer.Ordinal).ToArray();
    }

    static int LeeEmpresa(int posicion, StringBuilder nombre, StringBuilder ruta)
    {
        var empresas = Empresas();
        if (directorioBase == null) return ErrSesion;
        if (posicion >= empresas.Length) return ErrFinLista;
        using (var c = Abre(empresas[posicion]))
        using (var cmd = new SqliteCommand("SELECT CNOMBREEMPRESA FROM admParametros LIMIT 1", c))
        {
            nombre.Clear().Append(Convert.ToString(cmd.ExecuteScalar()));
        }
        ruta.Clear().Append(empresas[posicion]);
        return 0;
    }

    public static int fPosPrimerEmpresa(ref int idEmpresa, StringBuilder nombre, StringBuilder ruta)
    {
        idEmpresa = 0;
        return LeeEmpresa(idEmpresa, nombre, ruta);
    }

    public static int fPosSiguienteEmpresa(ref int idEmpresa, StringBuilder nombre, StringBuilder ruta)
    {
        idEmpresa++;
        return LeeEmpresa(idEmpresa, nombre, ruta);
    }

    static SqliteConnection Abre(string carpeta)
    {
        var c = new SqliteConnection("Data Source=" + Path.Combine(carpeta, ArchivoEmpresa) + ";Version=3;FailIfMissing=True");
        c.Open();
        return c;
    }

    public static int fAbreEmpresa(string directorio)
    {
        fCierraEmpresa();
        var carpeta = (directorio ?? "").Replace('\\', Path.DirectorySeparatorChar);
        if (!File.Exists(Path.Combine(carpeta, ArchivoEmpresa))) return ErrEmpresa;
        conexion = Abre(carpeta);
        directorioEmpresa = carpeta;
        return 0;
    }

    public static void fCierraEmpresa()
    {
        foreach (var r in new[] { cliente, direccion, producto, documento, movimiento }) Limpia(r);
        if (conexion != null) conexion.Dispose();
        conexion = null;
        directorioEmpresa = null;
    }

    public static int fError(int numero, StringBuilder mensaje, int longitud)
    {
        string texto;
        if (!Mensajes.TryGetValue(numero, out texto)) texto = "Error " + numero;
        if (numero == ErrBaseDatos && ultimoError != "") texto += ": " + ultimoError;
        mensaje.Clear().Append(texto.Length > longitud ? texto.Substring(0, longitud) : texto);
        return 0;
    }

    public static string rError(int numero)
    {
        var mensaje = new StringBuilder();
        fError(numero, mensaje, 512);
        return mensaje.ToString();
    }

    public static int fLeeDatoParametros(string campo, StringBuilder valor, int longitud)
    {
        if (conexion == null) return ErrEmpresa;
        return Ejecuta(() =>
        {
            var fila = Fila("SELECT * FROM admParametros LIMIT 1");
            return fila == null ? ErrNoEncontrado : Lee(fila, campo, valor, longitud);
        });
    }
    #endregion

    #region Base de datos
    static SqliteCommand Comando(string sql, params object[] valores)
    {
        var cmd = new SqliteCommand(sql, conexion);
        for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
        return cmd;
    }

    static Dictionary<string, object> Fila(string sql, params object[] valores)
    {
        using (var cmd = Comando(sql, valores))
        using (var dr = cmd.ExecuteReader())
        {
            if (!dr.Read()) return null;
            var fila = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < dr.FieldCount; i++) fila[dr.GetName(i)] = dr.GetValue(i);
            return fila;
        }
    }

    static object Escalar(string sql, params object[] valores)
    {
        using (var cmd = Comando(sql, valores)) return cmd.ExecuteScalar();
    }

    static int Ejecuta(Func<int> accion)
    {
        if (conexion == null) return ErrEmpresa;
        try { return accion(); }
        catch (SqliteException ex) { ultimoError = ex.Message; return ErrBaseDatos; }
    }

    static string Texto(object valor)
    {
        if (valor == null || valor is DBNull) return "";
        if (valor is double) return ((double)valor).ToString(CultureInfo.InvariantCulture);
        return Convert.ToString(valor, CultureInfo.InvariantCulture);
    }

    static int Lee(Dictionary<string, object> fila, string campo, StringBuilder valor, int longitud)
    {
        object dato;
        if (!fila.TryGetValue(campo, out dato)) return ErrCampo;
        var texto = Texto(dato);
        valor.Clear().Append(texto.Length > longitud ? texto.Substring(0, longitud) : texto);
        return 0;
    }

    static HashSet<string> Columnas(string tabla)
    {
        var columnas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var cmd = Comando("PRAGMA table_info(" + tabla + ")"))
        using (var dr = cmd.ExecuteReader())
            while (dr.Read()) columnas.Add(dr.GetString(1));
        return columnas;
    }

    static void Limpia(Registro r)
    {
        r.Id = 0;
        r.Insertando = r.Editando = false;
        r.Valores.Clear();
    }

    /// <summary>Runs an insert; when it answers 0 the record stands on the new row, whose id it gives.</summary>
    static int Alta(Registro r, out int id, Func<int> inserta)
    {
        long nuevo = 0;
        var resultado = Ejecuta(() =>
        {
            var error = inserta();
            if (error != 0) return error;
            Limpia(r);
            r.Id = nuevo = Convert.ToInt64(Escalar("SELECT last_insert_rowid()"));
            return 0;
        });
        id = (int)nuevo;
        return resultado;
    }

    static int Busca(Registro r, string where, params object[] valores)
    {
        return Ejecuta(() =>
        {
            var fila = Fila("SELECT * FROM " + r.Tabla + " WHERE " + where + " LIMIT 1", valores);
            Limpia(r);
            if (fila == null) return ErrNoEncontrado;
            r.Id = Convert.ToInt64(fila[r.Llave]);
            return 0;
        });
    }

    static int LeeDato(Registro r, string campo, StringBuilder valor, int longitud)
    {
        return Ejecuta(() =>
        {
            if (r.Id == 0) return ErrNoEncontrado;
            var fila = Fila("SELECT * FROM " + r.Tabla + " WHERE " + r.Llave + " = @p0", r.Id);
            return fila == null ? ErrNoEncontrado : Lee(fila, campo, valor, longitud);
        });
    }

    static int Edita(Registro r)
    {
        if (conexion == null) return ErrEmpresa;
        if (r.Id == 0) return ErrNoEncontrado;
        r.Valores.Clear();
        r.Editando = true;
        return 0;
    }

    static int Inserta(Registro r)
    {
        if (conexion == null) return ErrEmpresa;
        Limpia(r);
        r.Insertando = true;
        return 0;
    }

    static int SetDato(Registro r, string campo, string valor)
    {
        return Ejecuta(() =>
        {
            if (!r.Insertando && !r.Editando) return ErrEdicion;
            if (!Columnas(r.Tabla).Contains(campo)) return ErrCampo;
            r.Valores[campo] = valor;
            return 0;
        });
    }

    /// <summary>Writes the values set since the record was inserted or opened for edition.</summary>
    static int Guarda(Registro r)
    {
        return Ejecuta(() =>
        {
            if (!r.Insertando && !r.Editando) return ErrEdicion;
            var campos = r.Valores.Keys.ToList();
            var valores = campos.Select(c => r.Valores[c]).ToList();
            if (r.Insertando)
            {
                var sql = campos.Count == 0 ? "INSERT INTO " + r.Tabla + " DEFAULT VALUES" :
                    "INSERT INTO " + r.Tabla + " (" + string.Join(", ", campos) + ") VALUES (" +
                    string.Join(", ", campos.Select((c, i) => "@p" + i)) + ")";
                using (var cmd = Comando(sql, valores.ToArray())) cmd.ExecuteNonQuery();
                r.Id = Convert.ToInt64(Escalar("SELECT last_insert_rowid()"));
            }
            else if (campos.Count > 0)
            {
                valores.Add(r.Id);
                var sql = "UPDATE " + r.Tabla + " SET " + string.Join(", ", campos.Select((c, i) => c + " = @p" + i)) +
                    " WHERE " + r.Llave + " = @p" + campos.Count;
                using (var cmd = Comando(sql, valores.ToArray())) cmd.ExecuteNonQuery();
            }
            r.Insertando = r.Editando = false;
            r.Valores.Clear();
            return 0;
        });
    }

    static double Numero(string texto)
    {
        double n;
        return double.TryParse(texto, NumberStyles.Float, CultureInfo.CurrentCulture, out n) ||
               double.TryParse(texto, NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? n : 0;
    }
    #endregion

    #region Clientes y direcciones
    public static int fBuscaCteProv(string codigo)
    {
        return Busca(cliente, "CCODIGOCLIENTE = @p0", codigo ?? "");
    }

    public static int fLeeDatoCteProv(string campo, StringBuilder valor, int longitud)
    {
        return LeeDato(cliente, campo, valor, longitud);
    }

    public static int fAltaCteProv(ref int idCliente, ref tClientesProv datos)
    {
        var d = datos;
        var resultado = Alta(cliente, out idCliente, () =>
        {
            if (string.IsNullOrEmpty(d.cCodigoCliente)) return ErrCampo;
            if (Escalar("SELECT 1 FROM admClientes WHERE CCODIGOCLIENTE = @p0", d.cCodigoCliente) != null) return ErrDuplicado;
            var moneda = Escalar("SELECT CIDMONEDA FROM admMonedas WHERE CNOMBREMONEDA = @p0", d.cNombreMoneda);
            if (moneda == null) return ErrMoneda;
            using (var cmd = Comando("INSERT INTO admClientes (CCODIGOCLIENTE, CRAZONSOCIAL, CRFC, CFECHAALTA, CTIPOCLIENTE, " +
                "CESTATUS, CIDMONEDA, CIDMONEDA2) VALUES (@p0, @p1, @p2, @p3, @p4, 1, @p5, @p5)",
                d.cCodigoCliente, d.cRazonSocial, d.cRFC, Fecha(d.cFechaAlta), d.cTipoCliente, moneda))
                cmd.ExecuteNonQuery();
            return 0;
        });
        return resultado;
    }

    public static int fEditaCteProv() { return Edita(cliente); }
    public static int fSetDatoCteProv(string campo, string valor) { return SetDato(cliente, campo, valor); }
    public static int fGuardaCteProv() { return Guarda(cliente); }

    public static int fBuscaDireccionCteProv(string codigo, short tipoCatalogo)
    {
        return Busca(direccion, "CTIPOCATALOGO = @p1 AND CTIPODIRECCION = 0 AND CIDCATALOGO = " +
            "(SELECT CIDCLIENTEPROVEEDOR FROM admClientes WHERE CCODIGOCLIENTE = @p0)", codigo ?? "", tipoCatalogo);
    }

    public static int fEditaDireccion() { return Edita(direccion); }
    public static int fInsertaDireccion() { return Inserta(direccion); }
    public static int fSetDatoDireccion(string campo, string valor) { return SetDato(direccion, campo, valor); }

    /// <summary>A catalogue record keeps one address of each type: a new one replaces the one it had.</summary>
    public static int fGuardaDireccion()
    {
        if (direccion.Insertando)
        {
            var r = Ejecuta(() =>
            {
                var v = direccion.Valores;
                if (!v.ContainsKey("CIDCATALOGO") || !v.ContainsKey("CTIPOCATALOGO") || !v.ContainsKey("CTIPODIRECCION")) return ErrCampo;
                using (var cmd = Comando("DELETE FROM admDomicilios WHERE CIDCATALOGO = @p0 AND CTIPOCATALOGO = @p1 AND CTIPODIRECCION = @p2",
                    v["CIDCATALOGO"], v["CTIPOCATALOGO"], v["CTIPODIRECCION"])) cmd.ExecuteNonQuery();
                return 0;
            });
            if (r != 0) return r;
        }
        return Guarda(direccion);
    }
    #endregion

    #region Productos
    public static int fBuscaProducto(string codigo)
    {
        return Busca(producto, "CCODIGOPRODUCTO = @p0", codigo ?? "");
    }

    public static int fAltaProducto(ref int idProducto, ref tProducto datos)
    {
        var d = datos;
        var resultado = Alta(producto, out idProducto, () =>
        {
            if (string.IsNullOrEmpty(d.cCodigoProducto)) return ErrCampo;
            if (Escalar("SELECT 1 FROM admProductos WHERE CCODIGOPRODUCTO = @p0", d.cCodigoProducto) != null) return ErrDuplicado;
            using (var cmd = Comando("INSERT INTO admProductos (CCODIGOPRODUCTO, CNOMBREPRODUCTO, CTIPOPRODUCTO, " +
                "CFECHAALTAPRODUCTO, CSTATUSPRODUCTO, CPRECIO1) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                d.cCodigoProducto, d.cNombreProducto, d.cTipoProducto, Fecha(d.cFechaAltaProducto), d.cStatusProducto, d.cPrecio1))
                cmd.ExecuteNonQuery();
            return 0;
        });
        return resultado;
    }

    public static int fEditaProducto() { return Edita(producto); }
    public static int fSetDatoProducto(string campo, string valor) { return SetDato(producto, campo, valor); }
    public static int fGuardaProducto() { return Guarda(producto); }
    #endregion

    #region Documentos y movimientos
    static string Fecha(string mmddyyyy)
    {
        DateTime f;
        return DateTime.TryParseExact(mmddyyyy, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out f)
            ? f.ToString("yyyy-MM-dd") : DateTime.Now.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Creates the header with the series and next folio of its concept, the customer's name and RFC,
    /// and a digital-folio record in state 1 (not stamped).
    /// </summary>
    public static int fAltaDocumento(ref int idDocumento, ref tDocumento datos)
    {
        var d = datos;
        var resultado = Alta(documento, out idDocumento, () =>
        {
            var concepto = Fila("SELECT * FROM admConceptos WHERE CCODIGOCONCEPTO = @p0", d.aCodConcepto ?? "");
            if (concepto == null) return ErrConcepto;
            var cte = Fila("SELECT * FROM admClientes WHERE CCODIGOCLIENTE = @p0", d.aCodigoCteProv ?? "");
            if (cte == null) return ErrCliente;
            if (Escalar("SELECT 1 FROM admMonedas WHERE CIDMONEDA = @p0", d.aNumMoneda) == null) return ErrMoneda;
            var monedaCliente = Convert.ToInt32(cte["CIDMONEDA"]);
            if (d.aNumMoneda != (int)MonedasENTERO.MonedaNacional && monedaCliente != (int)MonedasENTERO.MonedaNacional &&
                monedaCliente != d.aNumMoneda) return ErrOtraMoneda;
            var idConcepto = concepto["CIDCONCEPTODOCUMENTO"];
            var serie = Texto(concepto["CSERIEPOROMISION"]);
            var folio = Convert.ToDouble(Escalar("SELECT COALESCE(MAX(CFOLIO), 0) + 1 FROM admDocumentos WHERE CIDCONCEPTODOCUMENTO = @p0 AND CSERIEDOCUMENTO = @p1", idConcepto, serie));
            using (var cmd = Comando("INSERT INTO admDocumentos (CIDCONCEPTODOCUMENTO, CSERIEDOCUMENTO, CFOLIO, CFECHA, " +
                "CIDCLIENTEPROVEEDOR, CRAZONSOCIAL, CRFC, CIDMONEDA, CREFERENCIA, CAFECTADO, CTOTAL) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, 1, 0)",
                idConcepto, serie, folio, Fecha(d.aFecha), cte["CIDCLIENTEPROVEEDOR"], cte["CRAZONSOCIAL"], cte["CRFC"], d.aNumMoneda, d.aReferencia))
                cmd.ExecuteNonQuery();
            return 0;
        });
        if (resultado == 0)
            resultado = Ejecuta(() =>
            {
                using (var cmd = Comando("INSERT INTO admFoliosDigitales (CIDDOCTO, CSERIE, CFOLIO, CESTADO) SELECT CIDDOCUMENTO, CSERIEDOCUMENTO, CFOLIO, 1 FROM admDocumentos WHERE CIDDOCUMENTO = @p0", documento.Id))
                    cmd.ExecuteNonQuery();
                return 0;
            });
        return resultado;
    }

    public static int fBuscarIdDocumento(int idDocumento)
    {
        return Busca(documento, "CIDDOCUMENTO = @p0", idDocumento);
    }

    public static int fLeeDatoDocumento(string campo, StringBuilder valor, int longitud)
    {
        return LeeDato(documento, campo, valor, longitud);
    }

    public static int fLeeDatoDocumento(string campo, StringBuilder valor, ref int error)
    {
        error = fLeeDatoDocumento(campo, valor, 256);
        return error;
    }

    public static int fEditarDocumento() { return Edita(documento); }
    public static int fSetDatoDocumento(string campo, string valor) { return SetDato(documento, campo, valor); }
    public static int fGuardaDocumento() { return Guarda(documento); }
    public static int fDesbloqueaDocumento() { return documento.Id == 0 ? ErrNoEncontrado : 0; }

    public static int fBorraDocumento()
    {
        return Ejecuta(() =>
        {
            if (documento.Id == 0) return ErrNoEncontrado;
            foreach (var sql in new[] { "DELETE FROM admMovimientos WHERE CIDDOCUMENTO = @p0",
                "DELETE FROM admFoliosDigitales WHERE CIDDOCTO = @p0", "DELETE FROM admDocumentos WHERE CIDDOCUMENTO = @p0" })
                using (var cmd = Comando(sql, documento.Id)) cmd.ExecuteNonQuery();
            Limpia(documento);
            return 0;
        });
    }

    public static int fAltaMovimiento(int idDocumento, ref int idMovimiento, ref tMovimiento datos)
    {
        var d = datos;
        var resultado = Alta(movimiento, out idMovimiento, () =>
        {
            if (Escalar("SELECT 1 FROM admDocumentos WHERE CIDDOCUMENTO = @p0", idDocumento) == null) return ErrNoEncontrado;
            var idProducto = Escalar("SELECT CIDPRODUCTO FROM admProductos WHERE CCODIGOPRODUCTO = @p0", d.aCodProdSer ?? "");
            if (idProducto == null) return ErrProducto;
            var idAlmacen = Escalar("SELECT CIDALMACEN FROM admAlmacenes WHERE CCODIGOALMACEN = @p0", d.aCodAlmacen ?? "");
            if (idAlmacen == null) return ErrAlmacen;
            var numero = Convert.ToInt64(Escalar("SELECT COUNT(*) + 1 FROM admMovimientos WHERE CIDDOCUMENTO = @p0", idDocumento));
            using (var cmd = Comando("INSERT INTO admMovimientos (CIDDOCUMENTO, CNUMEROMOVIMIENTO, CIDPRODUCTO, CIDALMACEN, " +
                "CUNIDADES, CPRECIO, CNETO) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                idDocumento, numero, idProducto, idAlmacen, d.aUnidades, d.aPrecio, d.aUnidades * d.aPrecio))
                cmd.ExecuteNonQuery();
            return 0;
        });
        if (resultado == 0)
            resultado = Ejecuta(() => { Totaliza(idDocumento); return 0; });
        return resultado;
    }

    public static int fEditarMovimiento() { return Edita(movimiento); }
    public static int fSetDatoMovimiento(string campo, string valor) { return SetDato(movimiento, campo, valor); }

    public static int fGuardaMovimiento()
    {
        var r = Guarda(movimiento);
        if (r == 0)
            r = Ejecuta(() => { Totaliza(Convert.ToInt64(Escalar("SELECT CIDDOCUMENTO FROM admMovimientos WHERE CIDMOVIMIENTO = @p0", movimiento.Id))); return 0; });
        return r;
    }

    /// <summary>Line total: net less discount, plus the tax of the company's tax slot.</summary>
    static void Totaliza(long idDocumento)
    {
        var slot = Texto(Escalar("SELECT CNUMIMPUESTOIVA FROM admParametros LIMIT 1"));
        using (var cmd = Comando("UPDATE admMovimientos SET CTOTAL = (CNETO - COALESCE(CDESCUENTO1, 0)) * (1 + COALESCE(CPORCENTAJEIMPUESTO" +
            (slot == "" ? "1" : slot) + ", 0) / 100.0) WHERE CIDDOCUMENTO = @p0", idDocumento)) cmd.ExecuteNonQuery();
        using (var cmd = Comando("UPDATE admDocumentos SET CTOTAL = (SELECT COALESCE(SUM(CTOTAL), 0) FROM admMovimientos WHERE CIDDOCUMENTO = @p0) WHERE CIDDOCUMENTO = @p0", idDocumento))
            cmd.ExecuteNonQuery();
    }
    #endregion

    #region Timbrado
    static Dictionary<string, object> DocumentoPorFolio(string concepto, string serie, double folio)
    {
        return Fila("SELECT D.*, F.CESTADO, F.CUUID FROM admDocumentos D JOIN admConceptos C ON C.CIDCONCEPTODOCUMENTO = D.CIDCONCEPTODOCUMENTO " +
            "LEFT JOIN admFoliosDigitales F ON F.CIDDOCTO = D.CIDDOCUMENTO WHERE C.CCODIGOCONCEPTO = @p0 AND D.CSERIEDOCUMENTO = @p1 AND D.CFOLIO = @p2",
            concepto ?? "", serie ?? "", folio);
    }

    /// <summary>
    /// Stamps the document: it needs lines and a valid receptor RFC; the folio record then holds a
    /// new UUID and state 4 (stamped).
    /// </summary>
    public static int fEmitirDocumento(string concepto, string serie, double folio, string password, string archivoAdicional)
    {
        return Ejecuta(() =>
        {
            var doc = DocumentoPorFolio(concepto, serie, folio);
            if (doc == null) return ErrNoEncontrado;
            if (Convert.ToInt64(Escalar("SELECT COUNT(*) FROM admMovimientos WHERE CIDDOCUMENTO = @p0", doc["CIDDOCUMENTO"])) == 0) return ErrSinMovimientos;
            if (!Regex.IsMatch(Texto(doc["CRFC"]), "^[A-ZÑ&]{3,4}[0-9]{6}[A-Z0-9]{3}$")) return ErrRFC;
            using (var cmd = Comando("UPDATE admFoliosDigitales SET CESTADO = 4, CUUID = @p1, CFECHAEMI = @p2 WHERE CIDDOCTO = @p0",
                doc["CIDDOCUMENTO"], Guid.NewGuid().ToString().ToUpperInvariant(), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")))
                cmd.ExecuteNonQuery();
            return 0;
        });
    }

    public static int fDocumentoUUID(string concepto, string serie, double folio, StringBuilder uuid)
    {
        return Ejecuta(() =>
        {
            var doc = DocumentoPorFolio(concepto, serie, folio);
            if (doc == null) return ErrNoEncontrado;
            uuid.Clear().Append(Texto(doc["CUUID"]));
            return 0;
        });
    }

    /// <summary>Writes the stamped document's XML as XML_SDK\{serie}{folio}.xml in the company's folder.</summary>
    public static int fEntregEnDiscoXML(string concepto, string serie, double folio, int formato, string plantilla)
    {
        return Ejecuta(() =>
        {
            var doc = DocumentoPorFolio(concepto, serie, folio);
            if (doc == null) return ErrNoEncontrado;
            if (Texto(doc["CESTADO"]) != "4") return ErrNoTimbrado;
            var emisor = Texto(Escalar("SELECT CRFCEMPRESA FROM admParametros LIMIT 1"));
            var xml = new StringBuilder();
            xml.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xml.AppendFormat(CultureInfo.InvariantCulture, "<Comprobante Serie=\"{0}\" Folio=\"{1}\" Fecha=\"{2}\" Total=\"{3:0.00}\" Moneda=\"{4}\">\n",
                Esc(serie), folio, Esc(Texto(doc["CFECHA"])), Convert.ToDouble(doc["CTOTAL"]), Esc(Texto(doc["CIDMONEDA"])));
            xml.AppendFormat("  <Emisor Rfc=\"{0}\"/>\n  <Receptor Rfc=\"{1}\" Nombre=\"{2}\"/>\n", Esc(emisor), Esc(Texto(doc["CRFC"])), Esc(Texto(doc["CRAZONSOCIAL"])));
            using (var cmd = Comando("SELECT P.CCODIGOPRODUCTO, M.CUNIDADES, M.CPRECIO, M.CTOTAL FROM admMovimientos M JOIN admProductos P ON P.CIDPRODUCTO = M.CIDPRODUCTO WHERE M.CIDDOCUMENTO = @p0 ORDER BY M.CNUMEROMOVIMIENTO", doc["CIDDOCUMENTO"]))
            using (var dr = cmd.ExecuteReader())
                while (dr.Read())
                    xml.AppendFormat(CultureInfo.InvariantCulture, "  <Concepto NoIdentificacion=\"{0}\" Cantidad=\"{1}\" ValorUnitario=\"{2}\" Importe=\"{3:0.00}\"/>\n",
                        Esc(dr.GetString(0)), dr.GetDouble(1), dr.GetDouble(2), dr.GetDouble(3));
            xml.AppendFormat("  <TimbreFiscalDigital UUID=\"{0}\"/>\n</Comprobante>\n", Esc(Texto(doc["CUUID"])));
            var carpeta = Path.Combine(directorioEmpresa, "XML_SDK");
            Directory.CreateDirectory(carpeta);
            File.WriteAllText(Path.Combine(carpeta, serie + folio.ToString() + ".xml"), xml.ToString());
            return 0;
        });
    }

    static string Esc(string texto)
    {
        return System.Security.SecurityElement.Escape(texto ?? "");
    }
    #endregion
}
