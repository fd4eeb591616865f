/*
 * Runs KNmDiasn against the AppServer host started in this process and checks what reaches the
 * caller: return codes, out and ref values, packets decoded as UTF-8 text, and server faults
 * surfacing as COMException. Static initializers pick a free loopback port and open the host
 * before any test runs. Connect points a new client at that host, and LoggedIn adds a successful
 * login, which the server requires for every call except ProgramLogin and BuscarFechaServidor. All
 * tests share one server and its single in-memory database, so each creates tables under its own
 * name, and a reused name would make CREATE TABLE fail.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmDiasnBD;
using Xunit;

namespace KNmDiasnBD.Tests
{
    /// <summary>
    /// Each test calls KNmDiasn as a COM client does, over net.tcp to the stand-in server hosted here.
    /// </summary>
    public class KNmDiasnTests
    {
        /// <summary>
        /// Static initializers run in textual order, so Server has its port before host uses it;
        /// moving host above this line would start it with a null Server.
        /// </summary>
        static readonly string Server = "localhost:" + FreePort();
        const string Service = "KNmDiasnWCF";
        /// <summary>
        /// Not readonly because the reconnect test closes it and starts a replacement; xUnit runs
        /// the tests of one class one after another by default, so the restart cuts no other test's
        /// call.
        /// </summary>
        static ServiceHost host = AppServer.Host.Start(Server, Service);

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused loopback port; the listener is stopped at
        /// once so the host can bind that port.
        /// </summary>
        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static KNmDiasn Connect()
        {
            KNmDiasn diasn = new KNmDiasn();
            diasn.Set_Appserver(Server, Service);
            return diasn;
        }

        static KNmDiasn LoggedIn()
        {
            KNmDiasn diasn = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, diasn.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return diasn;
        }

        static object[] Sql(KNmDiasn diasn, params object[] sqlAndValues)
        {
            object dataOut;
            string error;
            Assert.Equal(0, diasn.EjecutarSQL(sqlAndValues, out dataOut, out error));
            return (object[])dataOut;
        }

        static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        [Fact]
        public void ProgramLoginReturnsTheUserOrTheError()
        {
            using (KNmDiasn diasn = Connect())
            {
                object dataOut;
                string error;
                Assert.Equal(0, diasn.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
                // On success the server echoes the user name alone; an empty name gives 1 and the
                // error text.
                Assert.Equal(new object[] { "ana" }, (object[])dataOut);
                Assert.Equal(1, diasn.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
                Assert.Equal("Usuario requerido", error);
            }
        }

        [Fact]
        public void ProgramLoginOfAnythingButAnArrayIsAComException()
        {
            using (KNmDiasn diasn = Connect())
            {
                object dataOut;
                string error;
                // A string passed where an object array is expected must fail with a COMException.
                Assert.Throws<COMException>(() => diasn.ProgramLogin("ana", out dataOut, out error));
            }
        }

        [Fact]
        public void CallsBeforeLoggingInReachTheCallerWithTheServersText()
        {
            using (KNmDiasn diasn = Connect())
            {
                // The server's fault text must carry through into the COMException message.
                COMException e = Assert.Throws<COMException>(() => diasn.AS_GetProviderNames());
                Assert.Contains("Sesion no iniciada", e.Message);
            }
        }

        [Fact]
        public void EjecutarSQLCreatesFillsAndQueriesATable()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Sql(diasn, "CREATE TABLE SQL1 (id, name)");
                // An INSERT returns no columns, so the result is the count of changed rows, 1; the
                // SELECT with @p1 = 1 keeps only row 2, returned as one tab-joined line.
                Assert.Equal(new object[] { 1 }, Sql(diasn, "INSERT INTO SQL1 VALUES (@p1, @p2)", 1, "uno"));
                Sql(diasn, "INSERT INTO SQL1 VALUES (@p1, @p2)", 2, "dos");
                Assert.Equal(new object[] { "2\tdos" }, Sql(diasn, "SELECT * FROM SQL1 WHERE id > @p1", 1));

                object dataOut;
                string error;
                // A failing statement gives 1, an empty out array and SQLite's message in error.
                Assert.Equal(1, diasn.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out dataOut, out error));
                Assert.Empty((object[])dataOut);
                Assert.Contains("no such table", error);
            }
        }

        [Fact]
        public void ProviderNamesAndParamsNameTheTablesAndTheirColumns()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Sql(diasn, "CREATE TABLE PROV1 (code, path, size)");
                Assert.Contains("PROV1", ((string)diasn.AS_GetProviderNames()).Split(','));
                object ownerData = null;
                // The columns come back in declared order, joined by commas.
                Assert.Equal("code,path,size", diasn.AS_GetParams("PROV1", ref ownerData));
            }
        }

        [Fact]
        public void AS_GetRecordsReadsTheProviderOrTheCommandWithItsParams()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Sql(diasn, "CREATE TABLE REC1 (id, name)");
                Sql(diasn, "INSERT INTO REC1 VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
                int recsOut;
                object ownerData = null;

                object parameters = DBNull.Value;
                // Count 2 cuts the three rows to the first two, so RecsOut is 2; Params must come
                // back as an empty string.
                Assert.Equal("1\tuno\n2\tdos", Text(diasn.AS_GetRecords("REC1", 2, out recsOut, 0, null, ref parameters, ref ownerData)));
                Assert.Equal(2, recsOut);
                Assert.Equal("", parameters);

                parameters = 3;
                // The single value 3 binds to @p1, so only the row with id 3 is read.
                Assert.Equal("3\ttres", Text(diasn.AS_GetRecords("REC1", -1, out recsOut, 0, "SELECT * FROM REC1 WHERE id = @p1", ref parameters, ref ownerData)));
                Assert.Equal("", parameters);

                parameters = DBNull.Value;
                // The result "|" shows that DBNull reached the server as an empty-string @p1: in
                // SQLite, NULL || '|' gives NULL, which would come back as an empty packet.
                Assert.Equal("|", Text(diasn.AS_GetRecords("REC1", -1, out recsOut, 0, "SELECT @p1 || '|'", ref parameters, ref ownerData)));
            }
        }

        [Fact]
        public void AS_ApplyUpdatesInsertsThePacketsRows()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Sql(diasn, "CREATE TABLE UPD1 (id, name)");
                int errorCount;
                object ownerData = null;
                // Each packet line becomes one inserted row, its tab-separated values in column
                // order; with no failed rows the server returns null, which the caller must
                // receive as DBNull.Value.
                Assert.Equal(DBNull.Value, diasn.AS_ApplyUpdates("UPD1", Encoding.UTF8.GetBytes("1\tuno\n2\tdos"), 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                int recsOut;
                object parameters = DBNull.Value;
                Assert.Equal("1\tuno\n2\tdos", Text(diasn.AS_GetRecords("UPD1", -1, out recsOut, 0, null, ref parameters, ref ownerData)));
            }
        }

        [Fact]
        public void AS_RowRequestReturnsTheRowsOfItsKey()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Sql(diasn, "CREATE TABLE ROW1 (id, name)");
                Sql(diasn, "INSERT INTO ROW1 VALUES (1, 'uno'), (2, 'dos')");
                object ownerData = null;
                // Only the first tab-separated value of the packet's first line is the key, so
                // "2\tx" matches the row whose id reads "2" and ignores the x.
                Assert.Equal("2\tdos", Text(diasn.AS_RowRequest("ROW1", Encoding.UTF8.GetBytes("2\tx"), 0, ref ownerData)));
            }
        }

        [Fact]
        public void AS_DataRequestSendsItsDataAndDBNullAsAnEmptyString()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Assert.Equal("a,1", diasn.AS_DataRequest("X", new object[] { "a", 1 }));
                // DBNull as Data must reach the server as a single empty string.
                Assert.Equal("", diasn.AS_DataRequest("X", DBNull.Value));
            }
        }

        [Fact]
        public void AS_ExecuteReturnsTheRowsAffectedInParams()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Sql(diasn, "CREATE TABLE EXE1 (id)");
                Sql(diasn, "INSERT INTO EXE1 VALUES (1), (2), (3)");
                object parameters = 1;
                object ownerData = null;
                // With @p1 = 1 the DELETE removes ids 2 and 3, and Params comes back holding that
                // count, 2.
                diasn.AS_Execute("EXE1", "DELETE FROM EXE1 WHERE id > @p1", ref parameters, ref ownerData);
                Assert.Equal(2, parameters);
            }
        }

        [Fact]
        public void GenericReturnsTheSessionsUserAndCompanyWithItsInput()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                diasn.AsignaEmpresa(new object[] { "ACME" });
                object dataOut;
                // Generic returns its input's length, 2, and prefixes its output with the
                // session's user and the company set just above.
                Assert.Equal(2, diasn.Generic(new object[] { "x", 7 }, out dataOut));
                Assert.Equal(new object[] { "ana", "ACME", "x", 7 }, (object[])dataOut);
                // DBNull arrives as a one-element array holding an empty string: the length is 1,
                // and a single "" follows the user and company.
                Assert.Equal(1, diasn.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "ana", "ACME", "" }, (object[])dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            using (KNmDiasn diasn = Connect())
            {
                // Needs no login; the one-minute margin allows for the round trip, since server
                // and test share this machine's clock.
                Assert.InRange(diasn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidasAndGenerarRMTWriteTheirRows()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                diasn.ActualizarSalidas("PRG9");
                // ActualizarSalidas stores the program code with the session's user, so reading
                // SALIDAS by that code gives ana.
                Assert.Equal(new object[] { "ana" }, Sql(diasn, "SELECT user FROM SALIDAS WHERE program = @p1", "PRG9"));
                int id = diasn.GenerarRMT(new object[] { "a", "b" });
                // GenerarRMT returns the id of the new RMT row, whose data is its input joined by
                // a tab.
                Assert.Equal(new object[] { "a\tb" }, Sql(diasn, "SELECT data FROM RMT WHERE id = @p1", id));
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesThePathOfKnownCodes()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Sql(diasn, "INSERT INTO PROGRAMAS VALUES (@p1, @p2)", "NM01", "/bin/nm01");
                object dataOut;
                // A known code gives its path, a space and pStParams; an unknown one gives an
                // empty string.
                diasn.BuscarPathProgramaArreglo(new object[] { "NM01", "XX99" }, "-a", "U", "ana", out dataOut);
                Assert.Equal(new object[] { "/bin/nm01 -a", "" }, (object[])dataOut);
            }
        }

        [Fact]
        public void AS_GetRecordsReconnectsAndLogsInAgainAfterTheServerRestarts()
        {
            using (KNmDiasn diasn = LoggedIn())
            {
                Sql(diasn, "CREATE TABLE RECON1 (id)");
                Sql(diasn, "INSERT INTO RECON1 VALUES (5)");
                // Keeps the client's current channel, read from its private com field, so the test
                // can check afterwards that the channel was closed.
                ICommunicationObject dropped = (ICommunicationObject)typeof(KNmDiasn).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(diasn);
                // Restarting the host drops every session, but the in-memory database lives as
                // long as the process, so RECON1 and its row survive.
                host.Close();
                host = AppServer.Host.Start(Server, Service);
                int recsOut;
                object parameters = DBNull.Value;
                object ownerData = null;
                // A new session starts with no user, so this read succeeds only if the client
                // opens a new channel and logs in again before retrying.
                Assert.Equal("5", Text(diasn.AS_GetRecords("RECON1", -1, out recsOut, 0, null, ref parameters, ref ownerData)));
                Assert.Equal(CommunicationState.Closed, dropped.State);
            }
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmDiasn diasn = LoggedIn();
            diasn.Dispose();
            object dataOut;
            // After Dispose any further call must fail with a COMException.
            Assert.Throws<COMException>(() => diasn.Generic(new object[] { "x" }, out dataOut));
        }
    }
}
