// Stand-in for the application server behind IKFdSesioWCF, which cannot be had here. It keeps its
// data in one in-memory SQLite database, where a provider is the table of that name. Sign-in is not
// rebuilt: any non-empty user is accepted, without a password check.
namespace KFdSesioBD.AppServer
{
    /// <summary>
    /// One instance per client session; it holds the session's user and company.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : KFdSesioBD.ServiceReference.IKFdSesioWCF
    {
        /// <summary>
        /// The one database of the process, shared by every session under a lock.
        /// </summary>
        private static readonly Mono.Data.Sqlite.SqliteConnection conexion = Abrir();
        private string usuario;
        private string empresa;

        /// <summary>
        /// Port from the first argument, 8523 by default. Runs until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            System.ServiceModel.ServiceHost host = Iniciar(args.Length > 0 ? int.Parse(args[0]) : 8523);
            System.Console.WriteLine("Escuchando en " + host.BaseAddresses[0]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:{port}/KFdSesioWCF with the binding of ServiceWrapper.
        /// </summary>
        public static System.ServiceModel.ServiceHost Iniciar(int puerto)
        {
            System.ServiceModel.ServiceHost host = new System.ServiceModel.ServiceHost(typeof(ServidorAplicacion), new System.Uri("net.tcp://localhost:" + puerto + "/KFdSesioWCF"));
            System.ServiceModel.Description.ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(KFdSesioBD.ServiceReference.IKFdSesioWCF), new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None), "");
            KactusDiscovery.TiposConocidosBehavior.Aplicar(endpoint);
            host.Open();
            return host;
        }

        private static Mono.Data.Sqlite.SqliteConnection Abrir()
        {
            Mono.Data.Sqlite.SqliteConnection nueva = new Mono.Data.Sqlite.SqliteConnection("Data Source=:memory:");
            nueva.Open();
            return nueva;
        }

        /// <summary>
        /// Runs the SQL with the values as @p1, @p2, … and returns the rows of every result, each an
        /// object[], at most maximo of them (all when it is negative).
        /// </summary>
        private static object[] Consultar(string sql, object[] valores, int desde, int maximo)
        {
            System.Collections.Generic.List<object> filas = new System.Collections.Generic.List<object>();
            lock (conexion)
            {
                using (Mono.Data.Sqlite.SqliteCommand comando = new Mono.Data.Sqlite.SqliteCommand(sql, conexion))
                {
                    for (int i = desde; valores != null && i < valores.Length; i++)
                        comando.Parameters.AddWithValue("@p" + (i - desde + 1), valores[i]);
                    using (Mono.Data.Sqlite.SqliteDataReader lector = comando.ExecuteReader())
                    {
                        do
                        {
                            while (lector.Read() && (maximo < 0 || filas.Count < maximo))
                            {
                                object[] fila = new object[lector.FieldCount];
                                lector.GetValues(fila);
                                for (int c = 0; c < fila.Length; c++)
                                    if (fila[c] is System.DBNull)
                                        fila[c] = null;
                                filas.Add(fila);
                            }
                        } while (lector.NextResult());
                    }
                }
            }
            return filas.ToArray();
        }

        private static string Identificador(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private static object[] Columnas(string ProviderName)
        {
            lock (conexion)
            {
                using (Mono.Data.Sqlite.SqliteCommand comando = new Mono.Data.Sqlite.SqliteCommand("SELECT * FROM " + Identificador(ProviderName) + " LIMIT 0", conexion))
                using (Mono.Data.Sqlite.SqliteDataReader lector = comando.ExecuteReader())
                {
                    object[] nombres = new object[lector.FieldCount];
                    for (int c = 0; c < nombres.Length; c++)
                        nombres[c] = lector.GetName(c);
                    return nombres;
                }
            }
        }

        private void VerificarSesion()
        {
            if (this.usuario == null)
                throw new System.ServiceModel.FaultException("La sesión no ha ingresado: ejecute ProgramLogin primero");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no informado";
                return 1;
            }
            this.usuario = (string) pDataIN[0];
            pDataOUT = new object[] { this.usuario, System.DateTime.Now };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.VerificarSesion();
            pStError = "";
            try
            {
                pDataOUT = Consultar((string) pDataIN[0], pDataIN, 1, -1);
                return 0;
            }
            catch (Mono.Data.Sqlite.SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            this.VerificarSesion();
            System.Collections.Generic.List<string> nombres = new System.Collections.Generic.List<string>();
            foreach (object[] fila in Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, 0, -1))
                nombres.Add((string) fila[0]);
            return string.Join(",", nombres);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.VerificarSesion();
            object[] filas = Consultar(CommandText == "" ? "SELECT * FROM " + Identificador(ProviderName) : CommandText, Params, 0, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.VerificarSesion();
            return Columnas(ProviderName);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.VerificarSesion();
            System.Collections.Generic.List<object> errores = new System.Collections.Generic.List<object>();
            foreach (object[] fila in (object[]) Delta)
            {
                string[] marcas = new string[fila.Length];
                for (int c = 0; c < fila.Length; c++)
                    marcas[c] = "@p" + (c + 1);
                try
                {
                    Consultar("INSERT INTO " + Identificador(ProviderName) + " VALUES (" + string.Join(", ", marcas) + ")", fila, 0, -1);
                }
                catch (Mono.Data.Sqlite.SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.VerificarSesion();
            string primera = Identificador((string) Columnas(ProviderName)[0]);
            object[] filas = Consultar("SELECT * FROM " + Identificador(ProviderName) + " WHERE " + primera + " = @p1", new object[] { Row }, 0, 1);
            return filas.Length == 0 ? null : filas[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.VerificarSesion();
            Consultar(CommandText, Params as object[] ?? new object[] { Params }, 0, -1);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.VerificarSesion();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.VerificarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public System.DateTime BuscarFechaServidor()
        {
            this.VerificarSesion();
            return System.DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.VerificarSesion();
            if (string.IsNullOrEmpty(pDataIN[0] as string))
                throw new System.ServiceModel.FaultException("Empresa no informada");
            this.empresa = (string) pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.VerificarSesion();
            Consultar("CREATE TABLE IF NOT EXISTS salidas (programa TEXT, usuario TEXT, empresa TEXT, fecha TEXT)", null, 0, -1);
            Consultar("INSERT INTO salidas VALUES (@p1, @p2, @p3, @p4)", new object[] { pStCodProg, this.usuario, this.empresa, System.DateTime.Now.ToString("s") }, 0, -1);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.VerificarSesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = "/programas/" + pStTipUsua + "/" + pStCodUsua + "/" + pArrPrograma[i] + "?" + pStParams;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.VerificarSesion();
            return pDataIN.Length;
        }
    }
}
