/*
 * Logs in to the application server named on the command line and prints its date. It then creates
 * and fills a small table through EjecutarSQL and prints every row read back through the
 * Midas.IAppServer view of the same object.
 */
using System;
using KBiEntreBD;

namespace Example
{
    /// <summary>
    /// Plays the COM client: Example.exe HOST PORT USER PASSWORD.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            KBiEntre kbi = new KBiEntre();
            kbi.Set_Appserver(args[0], args[1]);
            object datosOUT;
            string error;
            // A result of 1 means the login failed, and error then holds the server's text, so
            // nothing else is tried.
            if (kbi.ProgramLogin(new object[] { args[2], args[3] }, out datosOUT, out error) == 1)
            {
                Console.WriteLine(error);
                return;
            }
            Console.WriteLine("Server date: " + kbi.BuscarFechaServidor());

            // IF NOT EXISTS lets the example run again against a server that keeps its tables,
            // though the insert below adds its two rows again each time.
            kbi.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS ejemplo (codigo INTEGER, nombre TEXT)" }, out datosOUT, out error);
            kbi.EjecutarSQL(new object[] { "INSERT INTO ejemplo VALUES (1, 'uno'), (2, 'dos')" }, out datosOUT, out error);

            int recsOut;
            object parametros = DBNull.Value;
            object ownerData = null;
            // A Count of -1 asks for every row; the records come back as an object[] whose items
            // are each one row's object[].
            object[] filas = (object[])((Midas.IAppServer)kbi).AS_GetRecords("ejemplo", -1, out recsOut, 0, null, ref parametros, ref ownerData);
            foreach (object[] fila in filas)
            {
                Console.WriteLine(string.Join(" | ", fila));
            }
            // After Dispose, calls such as BuscarFechaServidor throw a COMException.
            kbi.Dispose();
        }
    }
}
