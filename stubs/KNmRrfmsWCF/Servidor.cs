// Stand-in for the WCF application server, which can't be had here: a console program that
// listens on 127.0.0.1 and speaks net.tcp (framing, binary session encoding, SOAP) to the real
// WCF client, answering IKNmRrfmsWCF through a Sesion per connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

namespace KNmRrfmsWCF
{
    public static class Servidor
    {
        public static void Main(string[] args)
        {
            int puerto = Iniciar(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("Escuchando en net.tcp://127.0.0.1:" + puerto + "/IKNmRrfmsWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on 127.0.0.1:pPuerto (0 takes a free port) and answers the port.
        /// A connection that sends nothing for pInactividad seconds is closed.
        /// </summary>
        public static int Iniciar(int pPuerto, int pInactividad)
        {
            var oyente = new TcpListener(IPAddress.Loopback, pPuerto);
            oyente.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    var cliente = oyente.AcceptTcpClient();
                    cliente.ReceiveTimeout = pInactividad * 1000;
                    Task.Run(() => Atender(cliente));
                }
            });
            return ((IPEndPoint)oyente.LocalEndpoint).Port;
        }

        private static void Atender(TcpClient pCliente)
        {
            var sesion = new Sesion();
            var codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (pCliente)
            {
                var flujo = pCliente.GetStream();
                try
                {
                    while (true)
                    {
                        switch (flujo.ReadByte())
                        {
                            case 0x00:
                                Leer(flujo, 2);
                                break;
                            case 0x01:
                            case 0x03:
                                Leer(flujo, 1);
                                break;
                            case 0x02:
                                Leer(flujo, LeerLongitud(flujo));
                                break;
                            case 0x0C:
                                flujo.WriteByte(0x0B);
                                break;
                            case 0x06:
                                var pedido = codificador.ReadMessage(new ArraySegment<byte>(Leer(flujo, LeerLongitud(flujo))), buffers);
                                var respuesta = codificador.WriteMessage(sesion.Responder(pedido), int.MaxValue, buffers, 0);
                                flujo.WriteByte(0x06);
                                for (uint n = (uint)respuesta.Count; ; n >>= 7)
                                {
                                    flujo.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                                    if (n < 0x80) break;
                                }
                                flujo.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                                break;
                            case 0x07:
                                flujo.WriteByte(0x07);
                                return;
                            default:
                                return;
                        }
                    }
                }
                catch (IOException)
                {
                    // The session was inactive too long, or the client went away.
                }
            }
        }

        private static int LeerLongitud(Stream pFlujo)
        {
            int longitud = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = pFlujo.ReadByte();
                longitud |= (b & 0x7F) << desplazamiento;
                if (b < 0x80) return longitud;
            }
        }

        private static byte[] Leer(Stream pFlujo, int pLongitud)
        {
            var datos = new byte[pLongitud];
            pFlujo.ReadExactly(datos);
            return datos;
        }
    }
}
