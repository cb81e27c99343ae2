// Does the Midas client program's part, which can't run here: creates KNmRrfms as COM would,
// connects, logs in, applies VALUEs to PROVIDER, reads them back and asks the server's date.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmRrfmsBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var servidor = new KNmRrfms();
            try
            {
                servidor.Set_Appserver(args[0], args[1]);
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out object salida, out string error) == 1)
                {
                    Console.WriteLine(error);
                    return;
                }

                object propietario = null;
                object parametros = DBNull.Value;
                servidor.AS_ApplyUpdates(args[4], args.Skip(5).ToArray<object>(), 0, out int errores, ref propietario);
                foreach (var registro in (object[])servidor.AS_GetRecords(args[4], -1, out int leidos, 0, "", ref parametros, ref propietario))
                {
                    Console.WriteLine(registro);
                }
                Console.WriteLine(servidor.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                servidor.Dispose();
            }
        }
    }
}
