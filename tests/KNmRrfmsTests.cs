using System;
using System.Net;
using System.Net.Sockets;
using KNmRrfmsBD;
using Xunit;

namespace KNmRrfmsBD.Tests
{
    public class KNmRrfmsTests
    {
        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroConElMensajeDelTransporte()
        {
            var oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();

            var cliente = new KNmRrfms();
            cliente.Set_Appserver("127.0.0.1", puerto.ToString());
            int valor = cliente.ProgramLogin(new object[] { "usuario", "clave" }, out object salida, out string error);

            Assert.Equal(0, valor);
            Assert.Contains("127.0.0.1:" + puerto, error);
            cliente.Dispose();
        }
    }
}
