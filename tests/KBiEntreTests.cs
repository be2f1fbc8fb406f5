/*
 * Tests KBiEntre end to end against KBiEntreService over a real net.tcp channel. xUnit builds a
 * new instance for each test, so the constructor's host and client are fresh each time, and
 * Dispose aborts that host. The service's SQLite connection is static and opened only once, so
 * tables outlive a host and are shared by all tests in the process, which is why each test creates
 * a table with its own name. RestartServer and the login helper let the reconnect tests break a
 * live session and check what the client does next.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBiEntreBD;
using KBiEntreServer;
using Xunit;

namespace KBiEntreBD.Tests
{
    /// <summary>
    /// Drives KBiEntre as a COM caller would, through IKBiEntre and Midas.IAppServer, against the
    /// stand-in server hosted in this process on a free loopback port.
    /// </summary>
    public class KBiEntreTests : IDisposable
    {
        string port;
        ServiceHost host;
        KBiEntre kbi = new KBiEntre();
        /// <summary>
        /// The same KBiEntre seen through two interfaces, so calls go through the members a COM
        /// caller would use rather than through the class.
        /// </summary>
        IKBiEntre entre;
        Midas.IAppServer appServer;
        /// <summary>
        /// Out and ref targets shared by the helpers; each call overwrites them, so a test reads
        /// them right after the call that set them.
        /// </summary>
        object datosOUT;
        string error;
        object ownerData;

        public KBiEntreTests()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped at once so the service
            // host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            // Opening again while the static connection exists keeps the same in-memory database.
            this.host = KBiEntreService.Open(this.port, "ana", "secreto");
            this.entre = this.kbi;
            this.appServer = this.kbi;
            this.entre.Set_Appserver("localhost", this.port);
        }

        public void Dispose()
        {
            // Abort tears the host down at once instead of waiting for the client's open session
            // to close.
            this.host.Abort();
        }

        /// <summary>
        /// Aborts the server, as a lost connection would, and starts it again.
        /// </summary>
        void RestartServer(string password)
        {
            this.host.Abort();
            // The new host reuses the port and database, but the client's existing session is
            // broken; a different password lets a test make the automatic re-login fail.
            this.host = KBiEntreService.Open(this.port, "ana", password);
        }

        int Login(string password)
        {
            return this.entre.ProgramLogin(new object[] { "ana", password }, out this.datosOUT, out this.error);
        }

        object[] Sql(string sql)
        {
            // Asserts success, so a failing statement fails the test here rather than at a later
            // cast or comparison.
            Assert.Equal(0, this.entre.EjecutarSQL(new object[] { sql }, out this.datosOUT, out this.error));
            return (object[])this.datosOUT;
        }

        [Fact]
        public void ConnectsLogsInReadsTheDateAndCloses()
        {
            Assert.Equal(0, this.Login("secreto"));
            Assert.Equal(new object[] { "ana" }, this.datosOUT);
            // One minute each way, since the server's clock and the test's are read at different
            // moments.
            Assert.InRange(this.entre.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            this.kbi.Dispose();
            Assert.Throws<COMException>(() => this.entre.BuscarFechaServidor());
        }

        [Fact]
        public void FailedLoginReturnsOneWithTheServersText()
        {
            Assert.Equal(1, this.Login("mala"));
            Assert.Contains("contraseña incorrectos", this.error);
        }

        [Fact]
        public void GenericSendsDBNullAsOneEmptyString()
        {
            Assert.Equal(1, this.entre.Generic(DBNull.Value, out this.datosOUT));
            Assert.Equal(new object[] { "" }, this.datosOUT);
            Assert.Equal(2, this.entre.Generic(new object[] { "a", 5 }, out this.datosOUT));
        }

        [Fact]
        public void EjecutarSQLReturnsRowsOrTheDatabaseError()
        {
            this.Sql("CREATE TABLE sql_rows (a INTEGER, b TEXT)");
            this.Sql("INSERT INTO sql_rows VALUES (1, 'uno')");
            // SQLite gives INTEGER values back as long, hence 1L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, this.Sql("SELECT a, b FROM sql_rows"));

            // The server catches the SqliteException, returns 1 and puts its message, which names
            // the table, in error.
            Assert.Equal(1, this.entre.EjecutarSQL(new object[] { "SELECT * FROM missing_table" }, out this.datosOUT, out this.error));
            Assert.Contains("missing_table", this.error);
        }

        [Fact]
        public void SessionCallsReachTheServer()
        {
            this.entre.AsignaEmpresa(new object[] { "01" });
            this.entre.ActualizarSalidas("PROG1");
            Assert.Equal(3, this.entre.GenerarRMT(new object[] { 1, 2, 3 }));

            this.entre.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "U", "ana", out this.datosOUT);
            object[] paths = (object[])this.datosOUT;
            Assert.EndsWith("NOM001.exe", (string)paths[0]);
            Assert.EndsWith("NOM002.exe", (string)paths[1]);
        }

        [Fact]
        public void ProvidersAreReadThroughIAppServer()
        {
            this.Sql("CREATE TABLE read_rows (a INTEGER, b TEXT)");
            this.Sql("INSERT INTO read_rows VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");

            Assert.Contains("read_rows", (string)this.appServer.AS_GetProviderNames());
            Assert.Equal(new object[] { "a", "b" }, this.appServer.AS_GetParams("read_rows", ref this.ownerData));

            int recsOut;
            object parametros = DBNull.Value;
            // Count 2 stops the server's reader after two of the three rows; Params went in as
            // DBNull.Value and comes back as an empty string.
            object rows = this.appServer.AS_GetRecords("read_rows", 2, out recsOut, 0, null, ref parametros, ref this.ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, rows);
            Assert.Equal("", parametros);

            // The 3 is matched against SQLite's rowid, which for these three inserts runs 1, 2, 3,
            // so it selects the third row.
            Assert.Equal(new object[] { 3L, "tres" }, this.appServer.AS_RowRequest("read_rows", 3, 0, ref this.ownerData));
            // AS_DataRequest echoes its data, so DBNull.Value shows up as the same
            // one-empty-string array that Generic sends.
            Assert.Equal(new object[] { "" }, this.appServer.AS_DataRequest("read_rows", DBNull.Value));
        }

        [Fact]
        public void ProvidersAreWrittenThroughIAppServer()
        {
            this.Sql("CREATE TABLE write_rows (a INTEGER, b TEXT)");
            int errorCount;
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // With no errors the server returns null, which the caller receives as DBNull.Value.
            Assert.Equal(DBNull.Value, this.appServer.AS_ApplyUpdates("write_rows", delta, -1, out errorCount, ref this.ownerData));
            Assert.Equal(0, errorCount);

            object parametros = null;
            this.appServer.AS_Execute("write_rows", "DELETE FROM write_rows WHERE a = 1", ref parametros, ref this.ownerData);
            Assert.Equal(new object[] { new object[] { 2L, "dos" } }, this.Sql("SELECT * FROM write_rows"));

            // A one-value row against a two-column table makes SQLite reject the INSERT; the
            // server counts it as one error instead of throwing.
            this.appServer.AS_ApplyUpdates("write_rows", new object[] { new object[] { 3 } }, -1, out errorCount, ref this.ownerData);
            Assert.Equal(1, errorCount);
        }

        [Fact]
        public void ServerFaultsReachTheCallerAsCOMException()
        {
            int recsOut;
            object parametros = "";
            // The server's SqliteException travels as a fault carrying its message, which the
            // client raises as a COMException still naming the missing provider.
            COMException ex = Assert.Throws<COMException>(() =>
                this.appServer.AS_GetRecords("no_such_provider", -1, out recsOut, 0, null, ref parametros, ref this.ownerData));
            Assert.Contains("no_such_provider", ex.Message);
        }

        [Fact]
        public void AfterAConnectionLossEjecutarSQLLogsInAgainAndRuns()
        {
            Assert.Equal(0, this.Login("secreto"));
            this.RestartServer("secreto");

            // The old session is gone, yet EjecutarSQL is expected to log in again with the saved
            // credentials and run.
            Assert.Equal(new object[] { new object[] { 7L } }, this.Sql("SELECT 7"));
        }

        [Fact]
        public void CallsThatDoNotReconnectReportInactivity()
        {
            Assert.Equal(0, this.Login("secreto"));
            this.RestartServer("secreto");

            // BuscarFechaServidor does not log in again, so the lost session surfaces as a
            // COMException mentioning inactividad.
            COMException ex = Assert.Throws<COMException>(() => this.entre.BuscarFechaServidor());
            Assert.Contains("inactividad", ex.Message);
        }

        [Fact]
        public void ReconnectWithAChangedPasswordRaisesTheServersText()
        {
            Assert.Equal(0, this.Login("secreto"));
            this.RestartServer("otra");

            // The re-login still sends the old password, which the restarted server rejects, so
            // its login text reaches the caller in the COMException.
            COMException ex = Assert.Throws<COMException>(() => this.Sql("SELECT 7"));
            Assert.Contains("contraseña incorrectos", ex.Message);
        }
    }
}
