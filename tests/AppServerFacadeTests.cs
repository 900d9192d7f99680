using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KNmLivxdBD;
using Xunit;

namespace KNmLivxdBD.Tests
{
    public class AppServerFacadeTests
    {
        private const string Connectivity = "Ha ocurrido una falla de conectividad de Internet/Red, por favor cierre esta aplicación e intente nuevamente.";

        private static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        [Fact]
        public void UnreachableServer()
        {
            AppServerFacade facade = new AppServerFacade();
            facade.Set_Appserver("localhost", FreePort());

            int recsOut;
            object param = "", owner = null;
            COMException ex = Assert.Throws<COMException>(() => facade.AS_GetRecords("P", -1, out recsOut, 0, "", ref param, ref owner));
            Assert.Equal(Connectivity, ex.Message);

            object dataOut;
            string error;
            Assert.Equal(0, facade.ProgramLogin(new object[] { "user" }, out dataOut, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
