namespace AppServerClient.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using AppServerStandIn;
    using Xunit;

    // Each test talks through AppServerBridge to the stand-in application server, hosted here on a free local port.
    public class AppServerBridgeTests : IDisposable
    {
        /// <summary>
        /// The bridge's exception message must end with this text when a call made after a dropped
        /// connection is not reconnected.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly string port;
        private readonly AppServerBridge bridge = new AppServerBridge();
        private ServiceHost host;
        private object ownerData = "owner";

        public AppServerBridgeTests()
        {
            // Binding port 0 lets the system pick a free loopback port, and the listener is
            // stopped at once so the service host can take that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = AppServerService.Iniciar(port, "admin", "secreto");
            bridge.Set_Appserver("localhost", port);
        }

        public void Dispose()
        {
            bridge.Dispose();
            host.Close();
        }

        /// <summary>
        /// Returns the bridge's login code, 0 if accepted and 1 if rejected.
        /// </summary>
        private int Login(string clave)
        {
            object datos;
            string error;
            return bridge.ProgramLogin(new object[] { "admin", clave }, out datos, out error);
        }

        /// <summary>
        /// Fails the test unless the code is 0. A query returns all its rows flattened into one
        /// array, so rows (x,1) and (y,null) give x,1,y,null, and any other statement returns only
        /// its affected count.
        /// </summary>
        private object[] Sql(params object[] datos)
        {
            object salida;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(datos, out salida, out error));
            return (object[])salida;
        }

        /// <summary>
        /// Checks that RecsOut equals the packet's line count, 0 for empty text, so
        /// "1\tAna\n2\tLuis" must give 2. Also checks that the bridge has set Params to an empty
        /// string.
        /// </summary>
        private string GetRecords(string provider, int count, string commandText, object parametros)
        {
            int recsOut;
            string filas = Texto(bridge.AS_GetRecords(provider, count, out recsOut, 0, commandText, ref parametros, ref ownerData));
            Assert.Equal(filas == "" ? 0 : filas.Split('\n').Length, recsOut);
            Assert.Equal("", parametros);
            return filas;
        }

        private static string Texto(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete);
        }

        // Drops the connection: the server closes and comes back on the same port.
        private void Reiniciar(string clave)
        {
            // A new host makes new per-session instances, so the earlier login's session flag is
            // gone, while the static database keeps its tables.
            host.Close();
            host = AppServerService.Iniciar(port, "admin", clave);
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYClaveYRechazaOtros()
        {
            object datos;
            string error;
            // A wrong password gives code 1 and the server's error text, while the right one gives
            // 0, an empty error and the user name as the only output.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "admin", "malo" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
            Assert.Equal(new object[] { "admin" }, datos);
            Assert.Equal("", error);
            // Right after a restart, the test expects even a correct login to give 1 with some
            // error text.
            Reiniciar("secreto");
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void LecturaDeUnProveedor()
        {
            Login("secreto");
            Sql("CREATE TABLE LECTURA (CODIGO, NOMBRE)");
            Sql("INSERT INTO LECTURA VALUES ('1', 'Ana'), ('2', 'Luis'), ('3', 'Eva')");
            // Only rows 2 and 3 have CODIGO > '1', and Count -1 cuts none off.
            Assert.Equal("2\tLuis\n3\tEva", GetRecords("LECTURA", -1, "SELECT * FROM LECTURA WHERE CODIGO > ?", new object[] { "1" }));
            // An empty command text reads the whole table, and Count 2 keeps the first two rows.
            Assert.Equal("1\tAna\n2\tLuis", GetRecords("LECTURA", 2, "", DBNull.Value));
            Assert.Equal("owner", ownerData);
            Assert.Contains("LECTURA", ((string)bridge.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("CODIGO\nNOMBRE", bridge.AS_GetParams("LECTURA", ref ownerData));
            // RowRequest looks up the SQLite rowid, and Luis was inserted second, so his rowid is
            // 2.
            Assert.Equal("2\tLuis", Texto(bridge.AS_RowRequest("LECTURA", 2, 0, ref ownerData)));
            // DataRequest compares the table's first column, CODIGO, with the first value.
            Assert.Equal("3\tEva", Texto(bridge.AS_DataRequest("LECTURA", new object[] { "3" })));
        }

        [Fact]
        public void EscrituraDeUnProveedor()
        {
            Login("secreto");
            Sql("CREATE TABLE ESCRITURA (CODIGO PRIMARY KEY, NOMBRE)");
            int errores;
            // CODIGO is a primary key, so the second line, again code 1, fails: two of the three
            // lines go in and ErrorCount is 1. The server's null result comes back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("ESCRITURA", Encoding.UTF8.GetBytes("1\tAna\n1\tRepetido\n2\tLuis"), -1, out errores, ref ownerData));
            Assert.Equal(1, errores);
            object parametro = "1";
            // A single value passed as Params fills the one ? placeholder.
            bridge.AS_Execute("ESCRITURA", "DELETE FROM ESCRITURA WHERE CODIGO = ?", ref parametro, ref ownerData);
            Assert.Equal(new object[] { "2", "Luis" }, Sql("SELECT * FROM ESCRITURA"));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasAfectadasValoresOError()
        {
            Login("secreto");
            Sql("CREATE TABLE CONSULTA (A, B)");
            Assert.Equal(new object[] { 2 }, Sql("INSERT INTO CONSULTA VALUES (?, ?), (?, NULL)", "x", 1, "y"));
            // SQLite returns integers as long, so 1 reads back as 1L, and NULL reads back as null.
            Assert.Equal(new object[] { "x", 1L, "y", null }, Sql("SELECT * FROM CONSULTA"));
            object salida;
            string error;
            // A failing statement gives code 1, the database message and an empty output, without
            // throwing.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out salida, out error));
            Assert.Contains("no such table", error);
            Assert.Empty((object[])salida);
        }

        [Fact]
        public void ProcedimientosDelServidor()
        {
            Login("secreto");
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // The company set here is kept per session and used by ActualizarSalidas and
            // GenerarRMT.
            bridge.AsignaEmpresa(new object[] { "EMP1" });
            bridge.ActualizarSalidas("PRG1");
            Assert.Equal(new object[] { "PRG1" }, Sql("SELECT PROGRAMA FROM SALIDAS WHERE EMPRESA = 'EMP1'"));
            // GenerarRMT returns the new row's rowid and stores the input joined by tabs.
            int rmt = bridge.GenerarRMT(new object[] { "a", "b" });
            Assert.Equal(new object[] { "EMP1", "a\tb" }, Sql("SELECT EMPRESA, DATOS FROM RMT WHERE rowid = ?", rmt));
            Sql("INSERT INTO PROGRAMAS VALUES ('PRG1', 'prg1.exe')");
            object salida;
            // A code with no row in PROGRAMAS gets an empty path in its place.
            bridge.BuscarPathProgramaArreglo(new object[] { "PRG1", "OTRO" }, "", "", "", out salida);
            Assert.Equal(new object[] { "prg1.exe", "" }, salida);
            Assert.Equal(2, bridge.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, salida);
        }

        [Fact]
        public void ReconectaYRepiteLaLlamadaCuandoSeCaeLaConexion()
        {
            Login("secreto");
            Sql("CREATE TABLE RECONEXION (A)");
            Sql("INSERT INTO RECONEXION VALUES (1), (2)");
            // Rows written before the restart are still in the static database, and the test
            // expects GetRecords to reach them over the new connection.
            Reiniciar("secreto");
            Assert.Equal("1\n2", GetRecords("RECONEXION", -1, "", DBNull.Value));
        }

        // The stand-in keeps its database for two seconds, and the bridge waits one second for the reply:
        // the server does the call, but only after the bridge has given it up.
        private Task Retener()
        {
            ((IContextChannel)typeof(AppServerBridge).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bridge)).OperationTimeout = TimeSpan.FromSeconds(1);
            // Every Sql call on the server locks this static Db object, so holding it stalls any
            // call that touches the database.
            object db = typeof(AppServerService).GetField("Db", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ManualResetEvent retenida = new ManualResetEvent(false);
            // WaitOne returns only once the task holds the lock, so the next bridge call is sure
            // to wait on it.
            Task tarea = Task.Run(() => { lock (db) { retenida.Set(); Thread.Sleep(2000); } });
            retenida.WaitOne();
            return tarea;
        }

        [Fact]
        public void EscrituraSinRespuestaATiempoNoSeRepite()
        {
            Login("secreto");
            Sql("CREATE TABLE VENCIDA (A)");
            int errores;
            Task retenida = Retener();
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("VENCIDA", Encoding.UTF8.GetBytes("1"), -1, out errores, ref ownerData)).Message);
            retenida.Wait();
            retenida = Retener();
            object salida;
            string error;
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "INSERT INTO VENCIDA VALUES (2)" }, out salida, out error)).Message);
            retenida.Wait();
            // Each value is found exactly once, "1" as text from the delta and 2 as an integer, so
            // neither write was sent again after its timeout.
            Assert.Equal(new object[] { "1", 2L }, Sql("SELECT A FROM VENCIDA"));
        }

        [Fact]
        public void ErroresDelServidorLleganComoCOMException()
        {
            // Before login, the server's fault text reaches the caller unchanged as the
            // COMException message.
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
            Login("secreto");
            Assert.Contains("no such table", Assert.Throws<COMException>(() => bridge.AS_RowRequest("NO_EXISTE", 1, 0, ref ownerData)).Message);
            // A string passed where an array is expected fails with InvalidCastException, whose
            // type name starts the message.
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => bridge.GenerarRMT("no es arreglo")).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login("secreto");
            bridge.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void DBNullYValoresSolosSeEnvianComoArreglos()
        {
            Login("secreto");
            Sql("CREATE TABLE ARGUMENTOS (CODIGO, NOMBRE)");
            Sql("INSERT INTO ARGUMENTOS VALUES ('', 'Nadie'), ('1', 'Ana')");
            // A null command text still reads the whole table, and the row with an empty CODIGO
            // comes out as a line starting with a tab.
            Assert.Equal("\tNadie\n1\tAna", GetRecords("ARGUMENTOS", -1, null, DBNull.Value));
            Assert.Equal("1\tAna", GetRecords("ARGUMENTOS", -1, "SELECT * FROM ARGUMENTOS WHERE CODIGO = ?", "1"));
            // DBNull.Value matches the row with CODIGO '', because the Generic check below shows
            // DBNull going out as an array holding one empty string.
            Assert.Equal("\tNadie", Texto(bridge.AS_DataRequest("ARGUMENTOS", DBNull.Value)));
            object salida;
            Assert.Equal(1, bridge.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void LoginRechazadoAlReconectar()
        {
            Login("secreto");
            // The restarted server wants another password, so the login on reconnection is refused
            // and its error text becomes the exception message.
            Reiniciar("otra");
            Assert.Equal("Usuario o clave incorrectos", Assert.Throws<COMException>(() => GetRecords("SALIDAS", -1, "", DBNull.Value)).Message);
        }

        [Fact]
        public void SinReconexionCaidaDaElMensajeDeInactividad()
        {
            Login("secreto");
            Reiniciar("secreto");
            object salida;
            // Unlike GetRecords after a restart, Generic is expected to fail rather than
            // reconnect.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out salida)).Message);
        }
    }
}
