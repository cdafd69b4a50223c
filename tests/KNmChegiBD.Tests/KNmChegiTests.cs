using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmChegiBD;
using Xunit;

namespace KNmChegiBD.Tests
{
    /// <summary>
    /// Hosts the stand-in server through its own start code on a free loopback port.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Kept as text because Set_Appserver takes the port as a string; it is parsed to an int
        /// only for Start.
        /// </summary>
        public readonly string Port;
        /// <summary>
        /// Not readonly, because the restart test replaces it and Dispose must close whichever host
        /// is current.
        /// </summary>
        public ServiceHost Host;

        public ServerFixture()
        {
            Port = FreePort();
            Host = AppServer.Program.Start(int.Parse(Port));
        }

        public static string FreePort()
        {
            // Port 0 makes the system pick an unused port. The listener is stopped at once so that
            // the server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    /// <summary>
    /// Each test plays the COM client: it creates KNmChegi and calls only its members.
    /// </summary>
    public class KNmChegiTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public KNmChegiTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// A null port targets the fixture's server, while the timeout helper passes its second
        /// server's port. The assertion makes every caller start from a signed-in client.
        /// </summary>
        private KNmChegi Login(string port = null)
        {
            KNmChegi client = new KNmChegi();
            client.Set_Appserver("localhost", port ?? server.Port);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return client;
        }

        private static object[] Sql(KNmChegi client, string sql, int expected)
        {
            object dataOut;
            string error;
            Assert.Equal(expected, client.EjecutarSQL(new object[] { sql }, out dataOut, out error));
            return (object[])dataOut;
        }

        /// <summary>
        /// Runs job with a statement that adds one row to a new table after about a second, from a
        /// client of a second stand-in whose calls time out after 200 ms. The job must raise the
        /// timeout and leave one row, where a resent statement adds a second. Mono's server stops
        /// accepting once such a client goes, so the second stand-in is aborted afterwards.
        /// </summary>
        private void AssertTimeoutIsNotResent(string table, Action<KNmChegi, string> job)
        {
            // The table is created through the fixture's server, yet the second host sees it,
            // since both share the process's static database.
            KNmChegi reader = Login();
            Sql(reader, "CREATE TABLE " + table + " (N INTEGER)", 0);
            string port = ServerFixture.FreePort();
            ServiceHost host = AppServer.Program.Start(int.Parse(port));
            KNmChegi client = Login(port);
            // Reaches KNmChegi's private field named com by reflection and casts it to
            // IContextChannel, only to shorten OperationTimeout. Renaming that field breaks this
            // line.
            IContextChannel channel = (IContextChannel)typeof(KNmChegi).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            channel.OperationTimeout = TimeSpan.FromMilliseconds(200);
            // The recursive query counts to 5,000,000 and inserts only count(*), so one run adds
            // exactly one row, holding 5000000, and runs far longer than 200 ms.
            Assert.Throws<COMException>(() => job(client, "INSERT INTO " + table + " SELECT count(*) FROM (WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 5000000) SELECT x FROM c)"));
            Sql(reader, "SELECT N FROM " + table, 1);
            reader.Dispose();
            host.Abort();
        }

        [Fact]
        public void ProgramLogin_AcceptsAGoodPairAndRefusesAnEmptyPassword()
        {
            KNmChegi client = new KNmChegi();
            client.Set_Appserver("localhost", server.Port);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Contains("clave", error);
            client.Dispose();
        }

        [Fact]
        public void EjecutarSQL_RunsStatementsAndReportsBadSql()
        {
            KNmChegi client = Login();
            Sql(client, "CREATE TABLE T_SQL (ID INTEGER, NOMBRE TEXT)", 0);
            Sql(client, "INSERT INTO T_SQL VALUES (1, 'uno'), (2, 'dos')", 2);
            object[] rows = Sql(client, "SELECT NOMBRE FROM T_SQL ORDER BY ID", 2);
            // Ordered by ID, row index 1 is the second row (ID 2), and its first column is 'dos'.
            Assert.Equal("dos", ((object[])rows[1])[0]);
            object dataOut;
            string error;
            // A malformed statement gives -1, and error carries SQLite's message, which contains
            // the word syntax.
            Assert.Equal(-1, client.EjecutarSQL(new object[] { "SELEC mal" }, out dataOut, out error));
            Assert.Contains("syntax", error);
            client.Dispose();
            // The lambda captures dataOut and error from this method, because out arguments can't
            // come from the lambda's own parameters.
            AssertTimeoutIsNotResent("T_LENTO", (timedOut, sql) => timedOut.EjecutarSQL(new object[] { sql }, out dataOut, out error));
        }

        [Fact]
        public void Generic_AnswersTheCompanyAndTheItemsAndSendsDBNullAsEmptyText()
        {
            KNmChegi client = Login();
            client.AsignaEmpresa(new object[] { "EMP3" });
            object dataOut;
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "EMP3", "a", "b" }, (object[])dataOut);
            // Passing DBNull.Value instead of an array must reach the server as one empty-text
            // item, so the count is 1 and the answer is EMP3 then "".
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "EMP3", "" }, (object[])dataOut);
            client.Dispose();
        }

        [Fact]
        public void BuscarFechaServidor_AnswersTheServerDate()
        {
            KNmChegi client = Login();
            // Client and server run on one machine, so a one-minute window either side absorbs
            // call time.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.Dispose();
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheExitWithTheCompany()
        {
            KNmChegi client = Login();
            client.AsignaEmpresa(new object[] { "EMP5" });
            client.ActualizarSalidas("PROG5");
            // The exit row must carry the company set by AsignaEmpresa earlier in the same
            // session, here EMP5.
            object[] rows = Sql(client, "SELECT EMPRESA FROM SALIDAS WHERE PROGRAMA = 'PROG5'", 1);
            Assert.Equal("EMP5", ((object[])rows[0])[0]);
            client.Dispose();
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AnswersOnePathPerProgram()
        {
            KNmChegi client = Login();
            object dataOut;
            // Two program names must give two paths. The second path ends with personal.exe, a
            // space and the parameter text.
            client.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "-p 1", "A", "ana", out dataOut);
            object[] paths = (object[])dataOut;
            Assert.Equal(2, paths.Length);
            Assert.EndsWith("personal.exe -p 1", (string)paths[1]);
            client.Dispose();
        }

        [Fact]
        public void GenerarRMT_StoresEveryItem()
        {
            KNmChegi client = Login();
            Assert.Equal(2, client.GenerarRMT(new object[] { "RMT7a", "RMT7b" }));
            // The LIKE 'RMT7%' filter counts only this test's items in the shared RMT table, so
            // exactly 2 rows are expected.
            Sql(client, "SELECT ITEM FROM RMT WHERE ITEM LIKE 'RMT7%'", 2);
            client.Dispose();
        }

        [Fact]
        public void ProviderReads_FindTheProviderItsColumnsAndItsRows()
        {
            KNmChegi client = Login();
            Sql(client, "CREATE TABLE PROV8 (ID INTEGER, NOMBRE TEXT)", 0);
            Sql(client, "INSERT INTO PROV8 VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')", 3);
            object ownerData = null;
            Assert.Contains("PROV8", ((string)client.AS_GetProviderNames()).Split(','));
            // The parameters answer is the provider's column names joined by commas, in table
            // order.
            Assert.Equal("ID,NOMBRE", client.AS_GetParams("PROV8", ref ownerData));

            int recsOut;
            object parameters = DBNull.Value;
            // A null command text reads the whole provider, and Count 2 trims the result to rows 1
            // and 2, so 'tres' must be absent.
            string packet = (string)client.AS_GetRecords("PROV8", 2, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Contains("<FIELD attrname=\"NOMBRE\"", packet);
            Assert.DoesNotContain("tres", packet);
            // The value 3 is bound to the single ? placeholder, which leaves one row. On return
            // the ref argument must come back as "", as the later assertion checks.
            parameters = 3;
            packet = (string)client.AS_GetRecords("PROV8", -1, out recsOut, 0, "SELECT * FROM PROV8 WHERE ID = ?", ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Contains("NOMBRE=\"tres\"", packet);
            Assert.Equal("", parameters);

            // Asks for the rows whose first column equals 2, so only 'dos' may appear.
            packet = (string)client.AS_RowRequest("PROV8", 2, 0, ref ownerData);
            Assert.Contains("NOMBRE=\"dos\"", packet);
            Assert.DoesNotContain("uno", packet);
            // The key is the first element of the array, here 1, which selects only 'uno'.
            packet = (string)client.AS_DataRequest("PROV8", new object[] { 1 });
            Assert.Contains("NOMBRE=\"uno\"", packet);
            Assert.DoesNotContain("dos", packet);
            client.Dispose();
        }

        [Fact]
        public void AS_ApplyUpdates_AnswersDBNullWhenAllRunAndCountsFailures()
        {
            KNmChegi client = Login();
            Sql(client, "CREATE TABLE PROV9 (ID INTEGER)", 0);
            int errorCount;
            object ownerData = null;
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("PROV9", "INSERT INTO PROV9 VALUES (1); INSERT INTO PROV9 VALUES (2)", -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // The first statement fails because NADA9 doesn't exist, but the second still runs.
            // That gives one error, and the table ends with IDs 1, 2 and 3.
            object rs = client.AS_ApplyUpdates("PROV9", "INSERT INTO NADA9 VALUES (1); INSERT INTO PROV9 VALUES (3)", -1, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
            Assert.Contains("NADA9", (string)rs);
            Sql(client, "SELECT ID FROM PROV9", 3);
            client.Dispose();
            // The same no-resend check, run through AS_ApplyUpdates; PROV9_LENTO serves both as
            // the provider name and as the table the delta inserts into.
            AssertTimeoutIsNotResent("PROV9_LENTO", (timedOut, delta) => timedOut.AS_ApplyUpdates("PROV9_LENTO", delta, -1, out errorCount, ref ownerData));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandAndRaisesTheServerError()
        {
            KNmChegi client = Login();
            object parameters = null, ownerData = null;
            // The CREATE TABLE is checked through AS_GetParams, which must list the new table's
            // only column, A.
            client.AS_Execute("EXE10", "CREATE TABLE EXE10 (A TEXT)", ref parameters, ref ownerData);
            Assert.Equal("A", client.AS_GetParams("EXE10", ref ownerData));
            // The server's SQL error must reach the caller as a COMException whose message still
            // names the missing table NADA10.
            COMException ex = Assert.Throws<COMException>(() => client.AS_Execute("EXE10", "SELECT * FROM NADA10", ref parameters, ref ownerData));
            Assert.Contains("NADA10", ex.Message);
            client.Dispose();
        }

        [Fact]
        public void AS_GetRecords_LogsInAgainAfterTheServerRestarts()
        {
            KNmChegi client = Login();
            server.Host.Close();
            // The new host listens on the same port, and the tables survive because the database
            // is static in this process. The client's earlier session, however, is gone.
            server.Host = AppServer.Program.Start(int.Parse(server.Port));
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            // Succeeding here requires KNmChegi to sign in again on its own. SELECT 1 yields
            // exactly one record.
            client.AS_GetRecords("SALIDAS", -1, out recsOut, 0, "SELECT 1", ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            client.Dispose();
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmChegi client = Login();
            client.Dispose();
            // After Dispose, a call must fail with a COMException, not with a channel exception.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
