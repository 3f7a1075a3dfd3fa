// Stand-in for the Kactus application server (the WCF service KPnHissmWCF), which cannot be had here.
// It implements IAppServerService over net.tcp and answers every call from one in-memory SQLite database,
// in which a provider is the table of that name and a data packet is UTF-8 text: a line a row, its fields separated by a tab.
namespace AppServerStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using AppServerClient.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static readonly DbConnection Db = Abrir();
        private static string usuario;
        private static string clave;
        private bool sesionIniciada;
        private object empresa;

        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(args[0], args[1], args[2]);
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Iniciar(string port, string user, string password)
        {
            usuario = user;
            clave = password;
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/KPnHissmWCF");
            host.Open();
            return host;
        }

        private static DbConnection Abrir()
        {
            DbConnection db = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
            db.ConnectionString = "Data Source=:memory:";
            db.Open();
            using (DbCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE SALIDAS (PROGRAMA, EMPRESA); CREATE TABLE RMT (EMPRESA, DATOS); CREATE TABLE PROGRAMAS (CODIGO, RUTA)";
                cmd.ExecuteNonQuery();
            }
            return db;
        }

        // The rows of a query (NULL as null), or null for another statement, which gives its rows affected.
        private static List<object[]> Sql(string sql, IEnumerable<object> parametros, out int afectadas)
        {
            lock (Db)
            {
                using (DbCommand cmd = Db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (object valor in parametros)
                    {
                        DbParameter parametro = cmd.CreateParameter();
                        parametro.Value = valor;
                        cmd.Parameters.Add(parametro);
                    }
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        List<object[]> filas = new List<object[]>();
                        while (reader.Read())
                        {
                            object[] fila = new object[reader.FieldCount];
                            reader.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        afectadas = reader.RecordsAffected;
                        return reader.FieldCount > 0 ? filas : null;
                    }
                }
            }
        }

        private static List<object[]> Filas(string sql, params object[] parametros)
        {
            int afectadas;
            return Sql(sql, parametros, out afectadas);
        }

        private static string Unir(string separador, IEnumerable<object> valores)
        {
            return string.Join(separador, valores.Select(v => Convert.ToString(v)));
        }

        private static byte[] Paquete(IEnumerable<object[]> filas)
        {
            return Encoding.UTF8.GetBytes(Unir("\n", filas.Select(f => Unir("\t", f))));
        }

        private void Sesion()
        {
            if (!sesionIniciada)
            {
                throw new FaultException("Sesion no iniciada");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            sesionIniciada = Equals(pDataIN[0], usuario) && Equals(pDataIN[1], clave);
            pDataOUT = sesionIniciada ? new object[] { usuario } : new object[0];
            pStError = sesionIniciada ? "" : "Usuario o clave incorrectos";
            return sesionIniciada ? 0 : 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                int afectadas;
                List<object[]> filas = Sql((string)pDataIN[0], pDataIN.Skip(1), out afectadas);
                pDataOUT = filas == null ? new object[] { afectadas } : filas.SelectMany(f => f).ToArray();
                pStError = "";
                return 0;
            }
            catch (DbException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            List<object[]> filas = CommandText == "" ? Filas("SELECT * FROM " + ProviderName) : Filas(CommandText, Params);
            filas = Count == -1 ? filas : filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return Paquete(filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            ErrorCount = 0;
            foreach (string linea in Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] campos = linea.Split('\t');
                try
                {
                    Filas("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", campos.Select(c => "?")) + ")", campos);
                }
                catch (DbException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Filas(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Paquete(Filas("SELECT * FROM " + ProviderName + " WHERE rowid = ?", Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            object columna = Filas("PRAGMA table_info(" + ProviderName + ")")[0][1];
            return Paquete(Filas("SELECT * FROM " + ProviderName + " WHERE " + columna + " = ?", Data[0]));
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return Unir("\n", Filas("SELECT name FROM sqlite_master WHERE type = 'table'").Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Unir("\n", Filas("PRAGMA table_info(" + ProviderName + ")").Select(f => f[1]));
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Filas("INSERT INTO SALIDAS VALUES (?, ?)", pStCodProg, empresa);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            lock (Db)
            {
                Filas("INSERT INTO RMT VALUES (?, ?)", empresa, Unir("\t", pDataIN));
                return Convert.ToInt32(Filas("SELECT last_insert_rowid()")[0][0]);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(codigo => Filas("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", codigo).Select(f => f[0]).DefaultIfEmpty("").First()).ToArray();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }
    }
}
