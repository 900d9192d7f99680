/*
 * Uses the facade as a COM client would. The host and port come from the first two arguments and
 * the login user from the third. It then writes two rows to the "clientes" provider, reads them
 * back, asks for the server date and disposes the facade. Show prints nested object arrays
 * recursively in braces.
 */
using System;
using KNmLivxdBD;

namespace Example
{
    // The client's part: what a COM client program does with the facade.
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppServerFacade facade = new AppServerFacade();
            facade.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int login = facade.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Show(dataOut) + " " + error);

            int errorCount, recsOut;
            // owner and param go by ref, so the facade can replace them; param starts as an empty
            // string.
            object owner = null, param = "";
            object rows = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            Console.WriteLine("AS_ApplyUpdates: " + facade.AS_ApplyUpdates("clientes", rows, 0, out errorCount, ref owner) + " errores " + errorCount);
            object records = facade.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref param, ref owner);
            Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));
            Console.WriteLine("BuscarFechaServidor: " + facade.BuscarFechaServidor());

            facade.Dispose();
        }

        private static string Show(object value)
        {
            object[] items = value as object[];
            // Arrays are expanded element by element: { {1,"uno"} } prints as "{ { 1, uno } }";
            // any other value, null included, goes through Convert.ToString.
            return items == null ? Convert.ToString(value) : "{ " + string.Join(", ", Array.ConvertAll(items, Show)) + " }";
        }
    }
}
