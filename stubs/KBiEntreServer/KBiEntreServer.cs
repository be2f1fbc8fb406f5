// Stand-in for the application server behind IKBiEntreWCF, which can't be had here. It serves the
// contract over net.tcp with one in-memory SQLite database per process, whose tables are the
// providers. Every answer is computed from the call's input or from this server's own state.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using KactusDiscovery;
using KBiEntreBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBiEntreServer
{
    // A database error thrown from an operation reaches the client as a FaultException carrying the
    // database's message: Mono keeps the message of a thrown FaultException only with exception
    // details included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBiEntreService : IKBiEntreWCF
    {
        static SqliteConnection db;
        static string user;
        static string password;

        object empresa;
        List<string> salidas = new List<string>();

        /// <summary>
        /// Usage: KBiEntreServer.exe PORT USER PASSWORD. Serves until standard input ends.
        /// </summary>
        public static void Main(string[] args)
        {
            ServiceHost host = Open(args[0], args[1], args[2]);
            Console.WriteLine("Listening on " + ServiceWrapper<IKBiEntreWCF>.Address("localhost", args[0]));
            Console.In.ReadToEnd();
            host.Close();
        }

        public static ServiceHost Open(string port, string pUser, string pPassword)
        {
            user = pUser;
            password = pPassword;
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
            }
            ServiceHost host = new ServiceHost(typeof(KBiEntreService));
            KnownTypesSerializerBehavior.Apply(host.AddServiceEndpoint(typeof(IKBiEntreWCF),
                ServiceWrapper<IKBiEntreWCF>.CreateBinding(), ServiceWrapper<IKBiEntreWCF>.Address("localhost", port)));
            host.Open();
            return host;
        }

        /// <summary>
        /// Runs sql with the values as parameters @p0, @p1... and returns at most count rows (all
        /// for -1), each an object[].
        /// </summary>
        static object[] Query(string sql, int count, params object[] values)
        {
            lock (db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    List<object> rows = new List<object>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while ((count < 0 || rows.Count < count) && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                            {
                                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            }
                            rows.Add(row);
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        static string Table(string providerName)
        {
            return "\"" + providerName.Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                string[] names = new string[row.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    names[i] = "@p" + i;
                }
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", names) + ")", 0, row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Query(CommandText != "" ? CommandText : "SELECT * FROM " + Table(ProviderName), Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        /// <summary>
        /// The contract declares no known types for this operation, so the names go as one
        /// comma-separated string.
        /// </summary>
        public object AS_GetProviderNames()
        {
            List<string> names = new List<string>();
            foreach (object[] row in Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", -1))
            {
                names.Add((string)row[0]);
            }
            return string.Join(",", names);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            List<object> columns = new List<object>();
            foreach (object[] row in Query("PRAGMA table_info(" + Table(ProviderName) + ")", -1))
            {
                columns.Add(row[1]);
            }
            return columns.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] rows = Query("SELECT * FROM " + Table(ProviderName) + " WHERE rowid = @p0", 1, Row);
            return rows.Length == 0 ? null : rows[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, 0);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (!user.Equals(pDataIN[0]) || !password.Equals(pDataIN[1]))
            {
                pStError = "Usuario o contraseña incorrectos";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.salidas.Add(pStCodProg);
            Console.WriteLine("ActualizarSalidas: " + pStCodProg + " left; left so far: " + string.Join(", ", this.salidas));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                pDataOUT[i] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pArrPrograma[i] + ".exe");
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Console.WriteLine("GenerarRMT: " + pDataIN.Length + " items, company " + this.empresa);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.empresa = pDataIN[0];
            Console.WriteLine("AsignaEmpresa: " + this.empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Query((string)pDataIN[0], -1);
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
