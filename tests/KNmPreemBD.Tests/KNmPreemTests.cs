using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPreemBD.Tests
{
    public class KNmPreemTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture server;

        public KNmPreemTests(AppServerFixture server)
        {
            this.server = server;
        }

        KNmPreem LoggedIn(string user)
        {
            KNmPreem preem = new KNmPreem();
            preem.Set_Appserver(server.Address, "KNmPreemWCF");
            object dataOut;
            string error;
            Assert.Equal(0, preem.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error));
            Assert.Equal("", error);
            return preem;
        }

        static object[] Rows(string provider, KNmPreem preem, int count)
        {
            object parameters = new object[] { "a", 1 };
            object ownerData = null;
            int records;
            object[] rows = (object[])preem.AS_GetRecords(provider, count, out records, 0, "", ref parameters, ref ownerData);
            Assert.Equal(rows.Length, records);
            return rows;
        }

        /// <summary>
        /// Asserts that no errors were reported and returns the result, so callers can check it is
        /// DBNull.
        /// </summary>
        static object Apply(KNmPreem preem, string provider, params object[] rows)
        {
            object ownerData = null;
            int errorCount;
            object result = preem.AS_ApplyUpdates(provider, rows, 0, out errorCount, ref ownerData);
            Assert.Equal(0, errorCount);
            return result;
        }

        [Fact]
        public void Connect_CallsFailAsCOMExceptionUntilSetAppserver()
        {
            using KNmPreem preem = new KNmPreem();
            // Before Set_Appserver every call throws COMException, even BuscarFechaServidor, which
            // needs no login.
            Assert.Throws<COMException>(() => preem.BuscarFechaServidor());
            object dataOut;
            string error;
            Assert.Throws<COMException>(() => preem.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            preem.Set_Appserver(server.Address, "KNmPreemWCF");
            Assert.Equal(0, preem.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        [Fact]
        public void Login_ReturnsTheServersCodeAndData()
        {
            using KNmPreem preem = new KNmPreem();
            preem.Set_Appserver(server.Address, "KNmPreemWCF");
            object dataOut;
            string error;
            Assert.Equal(0, preem.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void Login_RefusedGivesOneAndTheServersText_ServerDownGivesZeroAndTheExceptionText()
        {
            using KNmPreem refused = new KNmPreem();
            refused.Set_Appserver(server.Address, "KNmPreemWCF");
            object dataOut;
            string error;
            Assert.Equal(1, refused.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Falta el usuario", error);

            KNmPreem down = new KNmPreem();
            // Nothing listens on a fresh FreePort, so the connection fails. The test expects code
            // 0, dataOut 0 and an error text that names the address.
            down.Set_Appserver("127.0.0.1:" + AppServerFixture.FreePort(), "KNmPreemWCF");
            Assert.Equal(0, down.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Contains("127.0.0.1", error);
        }

        [Fact]
        public void ReadProviderData()
        {
            using KNmPreem preem = LoggedIn("ana");
            Apply(preem, "LEER", new object[] { 1, "Ana" }, new object[] { 2, "Luis" }, new object[] { 3, "Eva" });
            // Three rows were applied, and a count of 2 returns the first two in the order they
            // were written.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, Rows("LEER", preem, 2));
            // The names come back comma-joined and include providers written by other tests of the
            // class, so this checks membership rather than equality.
            Assert.Contains("LEER", ((string)preem.AS_GetProviderNames()).Split(','));
            object ownerData = null;
            Assert.Equal(new object[] { 7, "fila" }, preem.AS_RowRequest("LEER", new object[] { 7, "fila" }, 1, ref ownerData));
            Assert.Equal(new object[] { "dato", 8 }, preem.AS_DataRequest("LEER", new object[] { "dato", 8 }));
        }

        [Fact]
        public void WriteProviderData()
        {
            using KNmPreem preem = LoggedIn("ana");
            Assert.Equal(DBNull.Value, Apply(preem, "ESCRIBIR", new object[] { 1, "Ana" }, new object[] { 2, "Luis" }));
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, Rows("ESCRIBIR", preem, -1));
            object parameters = new object[] { "p1", 3 };
            object ownerData = null;
            preem.AS_Execute("ESCRIBIR", "UPDATE", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "p1", 3 }, preem.AS_GetParams("ESCRIBIR", ref ownerData));
        }

        [Fact]
        public void Generic_PassesTheArrayOn()
        {
            using KNmPreem preem = LoggedIn("ana");
            object dataOut;
            Assert.Equal(3, preem.Generic(new object[] { "a", 1, 2.5 }, out dataOut));
            Assert.Equal(new object[] { "a", 1, 2.5 }, dataOut);
        }

        [Fact]
        public void ServerDate()
        {
            using KNmPreem preem = LoggedIn("ana");
            // Both processes read the same machine's clock, so a one-minute margin covers the
            // round trip.
            Assert.InRange(preem.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramPathsAndExits()
        {
            using KNmPreem preem = LoggedIn("ana");
            object dataOut;
            preem.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "A/NOM001", "A/NOM002" }, dataOut);
            preem.ActualizarSalidas("NOM003");
            Assert.Contains("ActualizarSalidas NOM003", server.Lines);
        }

        [Fact]
        public void CompanyAndRMT()
        {
            using KNmPreem preem = LoggedIn("ana");
            preem.AsignaEmpresa(new object[] { "E01", "Empresa" });
            object dataOut;
            string error;
            preem.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
            Assert.Equal("E01", ((object[])dataOut)[2]);
            Assert.Equal(3, preem.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void RunSQL()
        {
            using KNmPreem preem = LoggedIn("luis");
            object dataOut;
            string error;
            Assert.Equal(0, preem.EjecutarSQL(new object[] { "SELECT * FROM T", 5 }, out dataOut, out error));
            // Elements after the SQL text are ignored. The company is null because this session
            // never called AsignaEmpresa.
            Assert.Equal(new object[] { "SELECT * FROM T", "luis", null }, dataOut);
        }

        [Fact]
        public void DroppedSession_RetryingCallsReconnectAndReplayTheLogin()
        {
            using KNmPreem preem = LoggedIn("eva");
            server.Restart();
            using (KNmPreem other = LoggedIn("luis"))
            {
                Apply(other, "RETRY", new object[] { 3, "Eva" }, new object[] { 4, "Juan" });
            }
            Assert.Equal(2, Rows("RETRY", preem, -1).Length);

            server.Restart();
            // AS_DataRequest also reconnects and replays the login after a second restart.
            Assert.Equal(new object[] { "dato", 8 }, preem.AS_DataRequest("RETRY", new object[] { "dato", 8 }));
        }

        [Fact]
        public void DroppedSession_WritesAreNotSentAgainButTheSessionIsRebuilt()
        {
            using KNmPreem preem = LoggedIn("eva");
            server.Restart();
            // The first write after the restart throws, and no "AS_ApplyUpdates REENVIO" line ever
            // appears, so it was not resent. The next write succeeds, so the failed call had
            // already rebuilt the session.
            Assert.Throws<COMException>(() => Apply(preem, "REENVIO", new object[] { 1, "Ana" }));
            Assert.DoesNotContain("AS_ApplyUpdates REENVIO", server.Lines);
            Apply(preem, "REENVIO", new object[] { 2, "Luis" });

            server.Restart();
            object dataOut;
            string error;
            // EjecutarSQL likewise fails once and then works, and index 1 shows the replayed login
            // is still "eva".
            Assert.Throws<COMException>(() => preem.EjecutarSQL(new object[] { "SELECT 1", 2 }, out dataOut, out error));
            Assert.Equal(0, preem.EjecutarSQL(new object[] { "SELECT 1", 2 }, out dataOut, out error));
            Assert.Equal("eva", ((object[])dataOut)[1]);
        }

        [Fact]
        public void DroppedSession_CallsThatDoNotRetryReportCOMException()
        {
            using KNmPreem preem = LoggedIn("eva");
            server.Restart();
            object parameters = new object[] { "p1", 3 };
            object ownerData = null;
            // Neither AS_Execute nor Generic reconnects. Generic's message is expected to begin
            // with a System.ServiceModel type name and end with the fixed text for logging in
            // again.
            Assert.Throws<COMException>(() => preem.AS_Execute("NORETRY", "UPDATE", ref parameters, ref ownerData));
            object dataOut;
            COMException generic = Assert.Throws<COMException>(() => preem.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.StartsWith("System.ServiceModel.", generic.Message);
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", generic.Message);
        }

        [Fact]
        public void ServerFaultsReachTheCallerAsCOMExceptionWithTheirText()
        {
            using KNmPreem preem = LoggedIn("ana");
            object parameters = DBNull.Value;
            object ownerData = null;
            int records;
            COMException fault = Assert.Throws<COMException>(() => preem.AS_GetRecords("NINGUNO", -1, out records, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Proveedor desconocido: NINGUNO", fault.Message);
        }

        [Fact]
        public void InputConversions()
        {
            using KNmPreem preem = LoggedIn("ana");
            Apply(preem, "CONV", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            object ownerData = null;
            int records;
            // Both DBNull and a plain number as parameters still read both rows and come back as
            // an empty string.
            foreach (object given in new object[] { DBNull.Value, 5 })
            {
                object parameters = given;
                Assert.Equal(2, ((object[])preem.AS_GetRecords("CONV", -1, out records, 0, null, ref parameters, ref ownerData)).Length);
                Assert.Equal("", parameters);
            }
            Assert.Equal(new object[] { "" }, preem.AS_DataRequest("CONV", DBNull.Value));
            object dataOut;
            Assert.Equal(1, preem.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void Release_ClosesTheChannelAndAbortsAFaultedOne()
        {
            // After Dispose, calls throw COMException.
            KNmPreem closed = LoggedIn("ana");
            closed.Dispose();
            Assert.Throws<COMException>(() => closed.BuscarFechaServidor());

            // On a dropped session the first call fails and leaves the channel open but not closable.
            KNmPreem dropped = LoggedIn("ana");
            server.Restart();
            Assert.Throws<COMException>(() => dropped.BuscarFechaServidor());
            // The test passes only if Dispose does not throw on a channel whose session was
            // dropped.
            dropped.Dispose();

            // The second call finds the channel faulted.
            KNmPreem faulted = LoggedIn("ana");
            server.Restart();
            Assert.Throws<COMException>(() => faulted.BuscarFechaServidor());
            Assert.Throws<COMException>(() => faulted.BuscarFechaServidor());
            // Dispose must also complete without throwing on a channel that is already faulted.
            faulted.Dispose();
        }
    }
}
