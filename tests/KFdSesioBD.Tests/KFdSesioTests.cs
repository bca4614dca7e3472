namespace KFdSesioBD.Tests
{
    /// <summary>
    /// Starts the stand-in application server once, on a free localhost port.
    /// </summary>
    public class ServidorFixture : System.IDisposable
    {
        public readonly string Direccion;
        private System.ServiceModel.ServiceHost host;

        public ServidorFixture()
        {
            // Port 0 lets the operating system pick an unused port; the listener is stopped before
            // Iniciar so the host can bind that same port.
            System.Net.Sockets.TcpListener libre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((System.Net.IPEndPoint) libre.LocalEndpoint).Port;
            libre.Stop();
            // Iniciar returns only after host.Open, so the server is listening before any test
            // connects to Direccion.
            this.host = KFdSesioBD.AppServer.ServidorAplicacion.Iniciar(puerto);
            this.Direccion = "localhost:" + puerto;
        }

        public void Dispose()
        {
            this.host.Close();
        }
    }

    /// <summary>
    /// Every job through KFdSesio, as the desktop client calls it: Set_Appserver, then ProgramLogin.
    /// </summary>
    public class KFdSesioTests : Xunit.IClassFixture<ServidorFixture>, System.IDisposable
    {
        private ServidorFixture servidor;
        /// <summary>
        /// Every session made through Conectar is kept here so the class Dispose can close it,
        /// including sessions a test never disposes itself.
        /// </summary>
        private System.Collections.Generic.List<KFdSesio> sesiones = new System.Collections.Generic.List<KFdSesio>();

        public KFdSesioTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Closes every session of the test, so the server's sessions are not used up, and waits
        /// until the server has let them go: Mono's net.tcp listener loses a connection that comes
        /// in while a closed session is still in its list.
        /// </summary>
        public void Dispose()
        {
            foreach (KFdSesio sesion in this.sesiones)
                sesion.Dispose();
            System.Threading.Thread.Sleep(100);
        }

        private KFdSesio Conectar()
        {
            KFdSesio sesion = new KFdSesio();
            sesion.Set_Appserver(this.servidor.Direccion, "KFdSesioWCF");
            this.sesiones.Add(sesion);
            return sesion;
        }

        private KFdSesio Ingresar()
        {
            KFdSesio sesion = this.Conectar();
            object salida;
            string error;
            Xunit.Assert.Equal(0, sesion.ProgramLogin(new object[] { "prueba", "clave" }, out salida, out error));
            return sesion;
        }

        private static object[] Filas(KFdSesio sesion, params object[] sql)
        {
            object salida;
            string error;
            Xunit.Assert.Equal(0, sesion.EjecutarSQL(sql, out salida, out error));
            return (object[]) salida;
        }

        private KFdSesio ConTabla(string tabla)
        {
            KFdSesio sesion = this.Ingresar();
            // One command text holds both statements, and the server runs them in a single
            // command. The table name must be unique across this class, because every test shares
            // the one in-memory database and a second CREATE TABLE with the same name would fail.
            Filas(sesion, "CREATE TABLE " + tabla + " (id INTEGER, nombre TEXT); INSERT INTO " + tabla + " VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
            return sesion;
        }

        [Xunit.Fact]
        public void Set_Appserver_DaACadaClienteSuPropiaSesion()
        {
            KFdSesio ingresada = this.Ingresar();
            KFdSesio otra = this.Conectar();
            // The logged-in session answers, while the second client, which has its own
            // per-session server instance and no login, gets the server's not-logged-in fault as a
            // COMException.
            Xunit.Assert.Equal(1, ingresada.GenerarRMT(new object[] { "a" }));
            Xunit.Assert.StartsWith("La sesión no ha ingresado", Xunit.Assert.Throws<System.Runtime.InteropServices.COMException>(() => otra.GenerarRMT(new object[] { "a" })).Message);
        }

        [Xunit.Fact]
        public void ProgramLogin_AceptaUnUsuarioYRechazaElVacio()
        {
            KFdSesio sesion = this.Conectar();
            object salida;
            string error;
            Xunit.Assert.Equal(0, sesion.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Xunit.Assert.Equal("ana", ((object[]) salida)[0]);
            // An empty user makes the server return status 1 with "Usuario no informado", which is
            // expected to reach error unchanged.
            Xunit.Assert.NotEqual(0, this.Conectar().ProgramLogin(new object[] { "", "clave" }, out salida, out error));
            Xunit.Assert.Equal("Usuario no informado", error);
            // A second server of its own, so that closing it leaves the class fixture running for
            // the other tests.
            ServidorFixture caido = new ServidorFixture();
            sesion = new KFdSesio();
            sesion.Set_Appserver(caido.Direccion, "KFdSesioWCF");
            Xunit.Assert.Equal(0, sesion.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            // Under Mono a server that is gone makes the login time out, which must not read as success.
            caido.Dispose();
            Xunit.Assert.NotEqual(0, sesion.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
        }

        [Xunit.Fact]
        public void AS_GetProviderNames_ListaLasTablas()
        {
            KFdSesio sesion = this.ConTabla("proveedores_a");
            Filas(sesion, "CREATE TABLE proveedores_b (x)");
            // Provider names arrive as one comma-joined string of all table names in the shared
            // database, so other tests' tables may appear too; hence Contains rather than Equal.
            string[] nombres = ((string) sesion.AS_GetProviderNames()).Split(',');
            Xunit.Assert.Contains("proveedores_a", nombres);
            Xunit.Assert.Contains("proveedores_b", nombres);
        }

        [Xunit.Fact]
        public void AS_GetRecords_DevuelveHastaCountFilasDelComando()
        {
            KFdSesio sesion = this.ConTabla("registros");
            int recsOut;
            object parametros = new object[] { 1L };
            object owner = null;
            // Params {1} binds @p1, so id > 1 ordered by id gives "dos" then "tres". Count 1 stops
            // after the first row, so RecsOut is 1 and only {"dos"} returns.
            object[] filas = (object[]) sesion.AS_GetRecords("registros", 1, out recsOut, 0, "SELECT nombre FROM registros WHERE id > @p1 ORDER BY id", ref parametros, ref owner);
            Xunit.Assert.Equal(1, recsOut);
            Xunit.Assert.Equal(new object[] { new object[] { "dos" } }, filas);
            // Count -1 means no limit, and an empty CommandText makes the server read SELECT *
            // FROM "registros", giving all 3 rows. SQLite INTEGER values come back as long, hence
            // 3L.
            filas = (object[]) sesion.AS_GetRecords("registros", -1, out recsOut, 0, "", ref parametros, ref owner);
            Xunit.Assert.Equal(3, recsOut);
            Xunit.Assert.Equal(new object[] { 3L, "tres" }, filas[2]);
        }

        [Xunit.Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            object owner = null;
            // The server reads column names from a LIMIT 0 query, so the result is the declared
            // columns in order even though no row is read.
            Xunit.Assert.Equal(new object[] { "id", "nombre" }, this.ConTabla("parametros").AS_GetParams("parametros", ref owner));
        }

        [Xunit.Fact]
        public void AS_ApplyUpdates_InsertaElDeltaYCuentaLosErrores()
        {
            KFdSesio sesion = this.ConTabla("cambios");
            int errores;
            object owner = null;
            // Each delta row becomes INSERT INTO "cambios" VALUES (@p1, @p2). With no errors the
            // server returns null, which the test expects to reach the caller as DBNull.Value; the
            // count rises from 3 to 5.
            object resultado = sesion.AS_ApplyUpdates("cambios", new object[] { new object[] { 4L, "cuatro" }, new object[] { 5L, "cinco" } }, -1, out errores, ref owner);
            Xunit.Assert.Equal(0, errores);
            Xunit.Assert.Equal(System.DBNull.Value, resultado);
            Xunit.Assert.Equal(new object[] { new object[] { 5L } }, Filas(sesion, "SELECT count(*) FROM cambios"));
            // A one-value row against the two-column table makes SQLite fail. The server collects
            // that message, whose text the test expects to mention "2 columns", and sets
            // ErrorCount to 1 while going on to any later rows.
            resultado = sesion.AS_ApplyUpdates("cambios", new object[] { new object[] { 6L } }, -1, out errores, ref owner);
            Xunit.Assert.Equal(1, errores);
            Xunit.Assert.Contains("2 columns", (string) ((object[]) resultado)[0]);
        }

        [Xunit.Fact]
        public void AS_RowRequest_DevuelveLaFilaDeLaClave()
        {
            KFdSesio sesion = this.ConTabla("filas");
            object owner = null;
            // Row is matched against the table's first column, id: key 2 gives its whole row, and
            // key 9 finds none, so the server returns null.
            Xunit.Assert.Equal(new object[] { 2L, "dos" }, sesion.AS_RowRequest("filas", 2L, 0, ref owner));
            Xunit.Assert.Null(sesion.AS_RowRequest("filas", 9L, 0, ref owner));
        }

        [Xunit.Fact]
        public void AS_Execute_EjecutaElComandoConSusParametros()
        {
            KFdSesio sesion = this.ConTabla("ejecutar");
            object parametros = new object[] { "DOS", 2L };
            object owner = null;
            // Params binds @p1="DOS" and @p2=2, so only row 2 changes; selecting id < 3 shows row
            // 1 untouched beside it.
            sesion.AS_Execute("ejecutar", "UPDATE ejecutar SET nombre = @p1 WHERE id = @p2", ref parametros, ref owner);
            Xunit.Assert.Equal(new object[] { new object[] { "uno" }, new object[] { "DOS" } }, Filas(sesion, "SELECT nombre FROM ejecutar WHERE id < 3 ORDER BY id"));
        }

        [Xunit.Fact]
        public void AS_DataRequest_DevuelveLoQueRecibe()
        {
            Xunit.Assert.Equal(new object[] { 7L, "siete" }, this.Ingresar().AS_DataRequest("datos", new object[] { 7L, "siete" }));
        }

        [Xunit.Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            // A window of one minute either side of the client clock, since client and server run
            // on the same machine.
            Xunit.Assert.InRange(this.Ingresar().BuscarFechaServidor(), System.DateTime.Now.AddMinutes(-1), System.DateTime.Now.AddMinutes(1));
        }

        [Xunit.Fact]
        public void Generic_DevuelveLaEntradaYSuLargo()
        {
            object salida;
            // Generic echoes the input as pDataOUT and returns its element count, here 2.
            Xunit.Assert.Equal(2, this.Ingresar().Generic(new object[] { "a", 1L }, out salida));
            Xunit.Assert.Equal(new object[] { "a", 1L }, salida);
        }

        [Xunit.Fact]
        public void EjecutarSQL_DevuelveEstadoFilasYError()
        {
            KFdSesio sesion = this.Ingresar();
            Xunit.Assert.Equal(new object[] { new object[] { 3L, "x" } }, Filas(sesion, "SELECT @p1 + @p2, @p3", 1L, 2L, "x"));
            object salida;
            string error;
            // The misspelled keyword makes SQLite throw; the server catches the exception and
            // returns status 1 with the SQLite message in error, instead of a fault.
            Xunit.Assert.NotEqual(0, sesion.EjecutarSQL(new object[] { "SELEC 1" }, out salida, out error));
            Xunit.Assert.Contains("syntax error", error);
        }

        [Xunit.Fact]
        public void AsignaEmpresa_Y_ActualizarSalidas_RegistranLaSalida()
        {
            KFdSesio sesion = this.Ingresar();
            // The company set here is stored with each exit: each ActualizarSalidas call creates
            // salidas if missing and inserts program, user, company and time. The table is shared
            // with other tests, so the query filters by these two program codes.
            sesion.AsignaEmpresa(new object[] { "E01" });
            sesion.ActualizarSalidas("PRG01");
            sesion.ActualizarSalidas("PRG02");
            Xunit.Assert.Equal(new object[] { new object[] { "PRG01", "prueba", "E01" }, new object[] { "PRG02", "prueba", "E01" } },
                Filas(sesion, "SELECT programa, usuario, empresa FROM salidas WHERE programa IN (@p1, @p2) ORDER BY programa", "PRG01", "PRG02"));
        }

        [Xunit.Fact]
        public void BuscarPathProgramaArreglo_DaUnaRutaPorPrograma()
        {
            object salida;
            // Each program becomes /programas/{user type}/{user code}/{program}?{params}, in input
            // order.
            this.Ingresar().BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "p=1", "A", "U7", out salida);
            Xunit.Assert.Equal(new object[] { "/programas/A/U7/NOM01?p=1", "/programas/A/U7/NOM02?p=1" }, salida);
        }

        [Xunit.Fact]
        public void GenerarRMT_DevuelveElResultadoDelServicio()
        {
            Xunit.Assert.Equal(3, this.Ingresar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Xunit.Fact]
        public void Dispose_CierraElCanal()
        {
            KFdSesio sesion = this.Ingresar();
            // After Dispose a call must fail as COMException. This session is also in sesiones, so
            // the class Dispose disposes it again, and a KFdSesio that never had Set_Appserver
            // must dispose without error.
            sesion.Dispose();
            Xunit.Assert.Throws<System.Runtime.InteropServices.COMException>(() => sesion.BuscarFechaServidor());
            new KFdSesio().Dispose();
        }

        [Xunit.Fact]
        public void AS_GetRecords_ConvierteComandoYParametros()
        {
            KFdSesio sesion = this.ConTabla("conversiones");
            int recsOut;
            object owner = null;
            object parametros = System.DBNull.Value;
            // A DBNull Params is expected to reach @p1 as the empty string, giving the row {""}.
            Xunit.Assert.Equal(new object[] { new object[] { "" } }, sesion.AS_GetRecords("conversiones", -1, out recsOut, 0, "SELECT @p1", ref parametros, ref owner));
            parametros = 5L;
            // A scalar Params is expected to act as a one-element array binding @p1=5, and
            // afterwards the ref Params is expected to read "".
            Xunit.Assert.Equal(new object[] { new object[] { 5L } }, sesion.AS_GetRecords("conversiones", -1, out recsOut, 0, "SELECT @p1", ref parametros, ref owner));
            Xunit.Assert.Equal("", parametros);
            // A null CommandText is expected to behave like an empty one, reading the whole table,
            // 3 rows.
            sesion.AS_GetRecords("conversiones", -1, out recsOut, 0, null, ref parametros, ref owner);
            Xunit.Assert.Equal(3, recsOut);
        }

        [Xunit.Fact]
        public void DBNull_SeEnviaComoCadenaVacia()
        {
            KFdSesio sesion = this.Ingresar();
            // A DBNull sent as an array argument is expected to arrive as the one-element array
            // {""}, so Generic counts 1 element.
            Xunit.Assert.Equal(new object[] { "" }, sesion.AS_DataRequest("datos", System.DBNull.Value));
            object salida;
            Xunit.Assert.Equal(1, sesion.Generic(System.DBNull.Value, out salida));
            Xunit.Assert.Equal(new object[] { "" }, salida);
        }

        [Xunit.Fact]
        public void FallaDelServicio_LlegaComoCOMExceptionConSuTexto()
        {
            // An empty company makes the server raise a fault, whose text is expected as the
            // COMException's Message unchanged.
            Xunit.Assert.Equal("Empresa no informada", Xunit.Assert.Throws<System.Runtime.InteropServices.COMException>(() => this.Ingresar().AsignaEmpresa(new object[] { "" })).Message);
        }

        [Xunit.Fact]
        public void ValorQueNoEsArreglo_DaCOMException()
        {
            KFdSesio sesion = this.Ingresar();
            object salida;
            string error;
            // Each call passes a plain string where an array is expected, on a logged-in session,
            // so the refusal comes from the conversion and not from the login check.
            Xunit.Assert.Throws<System.Runtime.InteropServices.COMException>(() => sesion.ProgramLogin("ana", out salida, out error));
            Xunit.Assert.Throws<System.Runtime.InteropServices.COMException>(() => sesion.EjecutarSQL("SELECT 1", out salida, out error));
            Xunit.Assert.Throws<System.Runtime.InteropServices.COMException>(() => sesion.BuscarPathProgramaArreglo("NOM01", "", "", "", out salida));
            Xunit.Assert.Throws<System.Runtime.InteropServices.COMException>(() => sesion.GenerarRMT("a"));
            Xunit.Assert.Throws<System.Runtime.InteropServices.COMException>(() => sesion.AsignaEmpresa("E01"));
        }
    }
}
