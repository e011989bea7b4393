// Does the desktop client's part: what it does through COM, this does through the same interfaces.
//   mono Example.exe HOST PORT USER PASSWORD
using System;
using System.Text;
using KEdObDiaBD;
using Midas;

class Program
{
    static int Main(string[] args)
    {
        // Needs all four of HOST, PORT, USER and PASSWORD; with fewer it prints the usage line and
        // exits with 2.
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: mono Example.exe HOST PORT USER PASSWORD");
            return 2;
        }
        // Disposing the server at the end of the block closes its channel to the application
        // server.
        using (KEdObDia server = new KEdObDia())
        {
            // One object backs both interfaces, and Set_Appserver on it points the calls made
            // through both client and midas at HOST:PORT.
            IKEdObDia client = server;
            IAppServer midas = server;
            client.Set_Appserver(args[0], args[1]);

            object login;
            string error;
            int result = client.ProgramLogin(new object[] { args[2], args[3] }, out login, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + Show(login) + " " + error);
            // Only result 1, a refusal by the server, stops the run; if the server cannot be
            // reached, ProgramLogin still returns 0 and reports the failure in error.
            if (result == 1) { return 1; }

            string providers = (string)midas.AS_GetProviderNames();
            Console.WriteLine("AS_GetProviderNames: " + providers);
            // Takes the first name of the comma-separated provider list.
            string provider = providers.Split(',')[0];

            int errors;
            object ownerData = null;
            object delta = Encoding.UTF8.GetBytes("packet from " + args[2]);
            // The bytes become the provider's data packet, so the AS_GetRecords below returns
            // them; with USER ana it prints "packet from ana".
            Console.WriteLine("AS_ApplyUpdates: " + midas.AS_ApplyUpdates(provider, delta, 0, out errors, ref ownerData) + ", errors " + errors);

            int recsOut;
            object parameters = "1";
            // parameters "1" is sent as a one-item array and comes back as "", and ownerData
            // returns as the command and the parameters the server saw, such as "select/1:1".
            byte[] packet = (byte[])midas.AS_GetRecords(provider, -1, out recsOut, 0, "select", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(packet) + ", sent " + ownerData);

            client.AsignaEmpresa(new object[] { "01" });
            object rows;
            string sqlError;
            client.EjecutarSQL(new object[] { "select * from empleados" }, out rows, out sqlError);
            Console.WriteLine("EjecutarSQL: " + Show(rows) + " " + sqlError);
            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
        }
        return 0;
    }

    /// <summary>
    /// Joins an object[] inside brackets; any other value goes through Convert.ToString, which
    /// turns null into an empty string.
    /// </summary>
    static string Show(object values)
    {
        object[] array = values as object[];
        return array == null ? Convert.ToString(values) : "[" + string.Join(", ", array) + "]";
    }
}
