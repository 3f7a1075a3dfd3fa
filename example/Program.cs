/*
 * Logs in to the application server named by the first four arguments, creates a CLIENTES table,
 * sends two rows as a tab-separated delta, reads them back and prints them with the server date.
 */
namespace AppServerClient.Example
{
    using System;
    using System.Text;

    // Does through AppServerBridge what the Delphi MIDAS client does through COM.
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (AppServerBridge bridge = new AppServerBridge())
            {
                bridge.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // Code 1 means the login failed, so the error text is printed and the program
                // exits with 1.
                if (bridge.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                bridge.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES (CODIGO, NOMBRE)" }, out datos, out error);
                int errores;
                object ownerData = null;
                bridge.AS_ApplyUpdates("CLIENTES", Encoding.UTF8.GetBytes("1\tAna\n2\tLuis"), -1, out errores, ref ownerData);
                int recsOut;
                object parametros = DBNull.Value;
                // Count -1 reads every row, and an empty command text reads the whole table.
                byte[] filas = (byte[])bridge.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "", ref parametros, ref ownerData);
                Console.WriteLine("RecsOut: " + recsOut);
                Console.WriteLine(Encoding.UTF8.GetString(filas));
                Console.WriteLine("Fecha del servidor: " + bridge.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
