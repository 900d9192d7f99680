/*
 * Tests the facade against the in-process AppServerHost. xUnit builds a new instance per test,
 * which picks a free loopback port, starts the host there and points the facade at "localhost" and
 * that port; Dispose stops the host. The tests check that results and by-ref values come back, and
 * that server faults and dead links surface as COMException. They also check that the facade logs
 * in again after the host restarts, and that calls after Dispose fail.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AppServer;
using KNmLivxdBD;
using Xunit;

namespace KNmLivxdBD.Tests
{
    public class AppServerFacadeTests : IDisposable
    {
        /// <summary>
        /// UnreachableServer expects exactly this COMException message when nothing listens on the
        /// port.
        /// </summary>
        private const string Connectivity = "Ha ocurrido una falla de conectividad de Internet/Red, por favor cierre esta aplicación e intente nuevamente.";

        /// <summary>
        /// Field initializers run before the constructor, so port is known when host.Start and
        /// Set_Appserver use it.
        /// </summary>
        private readonly int port = FreePort();
        private readonly AppServerHost host = new AppServerHost();
        private readonly AppServerFacade facade = new AppServerFacade();

        public AppServerFacadeTests()
        {
            host.Start(port);
            facade.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Stop();
        }

        /// <summary>
        /// Binding port 0 lets the OS pick an unused port; the listener is stopped again so the
        /// host can bind it, or so that nothing listens there.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The stub answers a nonempty user with return 0 and pDataOUT = { user }, which tests
        /// compare against.
        /// </summary>
        private object Login(string user)
        {
            object dataOut;
            string error;
            Assert.Equal(0, facade.ProgramLogin(new object[] { user }, out dataOut, out error));
            return dataOut;
        }

        [Fact]
        public void UnreachableServer()
        {
            // Repoints the facade at a freshly freed port with no listener.
            facade.Set_Appserver("localhost", FreePort().ToString());

            int recsOut;
            object param = "", owner = null;
            COMException ex = Assert.Throws<COMException>(() => facade.AS_GetRecords("P", -1, out recsOut, 0, "", ref param, ref owner));
            Assert.Equal(Connectivity, ex.Message);

            object dataOut;
            string error;
            // Unlike the AS_ calls, login and business calls are expected to report the failure
            // through a nonzero result and error text rather than throw.
            Assert.NotEqual(0, facade.ProgramLogin(new object[] { "user" }, out dataOut, out error));
            Assert.False(string.IsNullOrEmpty(error));
            Assert.NotEqual(0, facade.Procesar(new object[] { "p" }, out dataOut, out error));
        }

        [Fact]
        public void ProgramLogin()
        {
            Assert.Equal(new object[] { "ana" }, Login("ana"));

            object dataOut;
            string error;
            // The stub rejects an empty user with 1 and "Usuario requerido", and the test expects
            // both to pass through unchanged.
            Assert.NotEqual(0, facade.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario requerido", error);
        }

        [Fact]
        public void ProviderData()
        {
            Login("ana");
            int errorCount, recsOut;
            object owner = null, param = new object[] { "p" };
            object[] rows = { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // The stub returns null here, and the test expects the facade to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, facade.AS_ApplyUpdates("datos", rows, 0, out errorCount, ref owner));
            Assert.Equal(0, errorCount);

            Assert.Equal(rows, facade.AS_GetRecords("datos", -1, out recsOut, 0, null, ref param, ref owner));
            Assert.Equal(2, recsOut);
            // The stub leaves Params as { "p" }, yet the test expects param to come back as an
            // empty string.
            Assert.Equal("", param);
            Assert.Contains("datos", (object[])facade.AS_GetProviderNames());
            // The stub's AS_GetParams answers with the row count of the provider, 2 after the two
            // rows above.
            Assert.Equal(2, facade.AS_GetParams("datos", ref owner));
        }

        [Fact]
        public void RowDataAndExecuteRequests()
        {
            object owner = null, param = DBNull.Value;
            Assert.Equal(new object[] { 7, "fila" }, facade.AS_RowRequest("datos", new object[] { 7, "fila" }, 1, ref owner));
            // The stub echoes Data, so this expects DBNull.Value to reach it as an array holding
            // one empty string.
            Assert.Equal(new object[] { "" }, facade.AS_DataRequest("datos", DBNull.Value));
            facade.AS_Execute("datos", "DELETE FROM t", ref param, ref owner);
            Assert.Equal("DELETE FROM t", owner);
        }

        [Fact]
        public void BusinessCalls()
        {
            Login("ana");
            object dataOut;
            string error;
            // With DBNull.Value arriving as { "" }, the stub returns its length, 1, and prepends
            // the logged-in user: { "ana", "" }.
            Assert.Equal(1, facade.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "" }, dataOut);
            Assert.Equal(0, facade.Procesar(new object[] { "p" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "p" }, dataOut);
            Assert.Equal(0, facade.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "SELECT 1" }, dataOut);
            // The stub returns the input length: three elements give 3.
            Assert.Equal(3, facade.GenerarRMT(new object[] { 1, 2, 3 }));
            facade.AsignaEmpresa(new object[] { "01", "Empresa" });
            facade.ActualizarSalidas("PRG");
            facade.BuscarPathProgramaArreglo(new object[] { "PRG" }, "x", "T", "U", out dataOut);
            Assert.Equal(new object[] { "PRG", "x", "T", "U" }, dataOut);
            // Allows a minute either side of local time for clock and call delay.
            Assert.InRange(facade.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ServerFaultBecomesCOMException()
        {
            int recsOut;
            object param = "", owner = null;
            // No test ever fills "nadie", so the stub throws a FaultException that the host sends
            // as a SOAP fault; the message text is expected to survive into the COMException.
            COMException ex = Assert.Throws<COMException>(() => facade.AS_GetRecords("nadie", -1, out recsOut, 0, "", ref param, ref owner));
            Assert.Equal("Proveedor desconocido: nadie", ex.Message);
        }

        [Fact]
        public void DroppedLinkConnectsAndLogsInAgain()
        {
            // The stub's tables are static, so "caidas" keeps its rows across host restarts within
            // the process.
            Login("eva");
            // Stopping the host closes every connection, and restarting gives a new AppService per
            // connection that holds no user.
            host.Stop();
            host.Start(port);
            int errorCount, recsOut;
            object owner = null, param = "";
            Assert.Equal(DBNull.Value, facade.AS_ApplyUpdates("caidas", new object[] { "fila" }, 0, out errorCount, ref owner));
            Assert.Equal(new object[] { "fila" }, facade.AS_GetRecords("caidas", -1, out recsOut, 0, "", ref param, ref owner));

            host.Stop();
            host.Start(port);
            object dataOut;
            string error;
            Assert.Equal(0, facade.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // The fresh session only knows "eva" if the facade sent ProgramLogin again on the new
            // connection before EjecutarSQL.
            Assert.Equal(new object[] { "eva", "SELECT 1" }, dataOut);

            host.Stop();
            // With the host stopped for good, reconnecting cannot succeed and a COMException is
            // expected.
            Assert.Throws<COMException>(() => facade.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        }

        [Fact]
        public void CallAfterDispose()
        {
            Login("ana");
            facade.Dispose();
            // After Dispose, the call is expected to fail with a COMException whose message names
            // ObjectDisposedException.
            COMException ex = Assert.Throws<COMException>(() => facade.GenerarRMT(new object[] { 1 }));
            Assert.Contains("ObjectDisposedException", ex.Message);
        }
    }
}
