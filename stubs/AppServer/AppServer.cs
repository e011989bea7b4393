// Stand-in for the remote application server behind contract IKEdObDiaWCF, which is a host program of
// its own and is not part of this library. It keeps providers (a data packet each) in memory by name and
// answers every operation from what it was sent and what it holds. Start it with
//   mono AppServer.exe PORT [PROVIDER ...]
// and it listens on net.tcp://localhost:PORT/IKEdObDiaWCF, where KactusDiscovery.ServiceWrapper connects.
// Under Mono an object[] in a result typed object does not serialize, so those answers are strings or byte[].
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KEdObDiaBD.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own message only when exception details are included in faults.
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKEdObDiaWCF
    {
        class Provider
        {
            public byte[] Packet = new byte[0];
            public object Params = "";
        }

        static readonly Dictionary<string, Provider> Providers = new Dictionary<string, Provider>();
        static readonly Dictionary<string, int> Salidas = new Dictionary<string, int>();

        /// <summary>Logins taken since start, so a replayed login can be seen.</summary>
        public static int Logins;

        // The company that AsignaEmpresa sets for this session.
        string empresa = "";

        public static ServiceHost Open(int port, params string[] providers)
        {
            lock (Providers)
            {
                foreach (string name in providers)
                {
                    if (!Providers.ContainsKey(name)) { Providers[name] = new Provider(); }
                }
            }
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKEdObDiaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + typeof(IKEdObDiaWCF).Name);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono AppServer.exe PORT [PROVIDER ...]");
                Environment.Exit(2);
            }
            string[] providers = new string[args.Length - 1];
            Array.Copy(args, 1, providers, 0, providers.Length);
            ServiceHost host = Open(int.Parse(args[0]), providers);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address + "; providers: " + string.Join(",", providers));
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            host.Close();
        }

        static Provider Find(string name)
        {
            lock (Providers)
            {
                Provider provider;
                if (name == null || !Providers.TryGetValue(name, out provider))
                {
                    throw new FaultException("Unknown provider: " + name);
                }
                return provider;
            }
        }

        /// <summary>Count and values, so that what was sent can be read back.</summary>
        static string Describe(object[] values)
        {
            return values == null ? "null" : values.Length + ":" + string.Join("|", values);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider provider = Find(ProviderName);
            byte[] packet = Delta as byte[];
            if (packet == null)
            {
                ErrorCount = 1;
                return "Delta is not a data packet";
            }
            lock (provider) { provider.Packet = packet; }
            ErrorCount = 0;
            OwnerData = packet.Length;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider provider = Find(ProviderName);
            RecsOut = Count;
            OwnerData = (CommandText ?? "null") + "/" + Describe(Params);
            lock (provider) { return provider.Packet; }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Find(ProviderName);
            return ProviderName + "/" + Describe(Data);
        }

        public object AS_GetProviderNames()
        {
            lock (Providers) { return string.Join(",", Providers.Keys); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider provider = Find(ProviderName);
            OwnerData = ProviderName;
            lock (provider) { return provider.Params; }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Find(ProviderName);
            OwnerData = RequestType;
            return ProviderName + "/" + Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider provider = Find(ProviderName);
            lock (provider) { provider.Params = Params; }
            OwnerData = CommandText;
            Params = ProviderName + "/" + CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = new object[0];
                pStError = "Login refused: the user is empty";
                return 1;
            }
            int logins = System.Threading.Interlocked.Increment(ref Logins);
            pDataOUT = new object[] { user, logins };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[pDataIN.Length + 1];
            pDataOUT[0] = empresa;
            Array.Copy(pDataIN, 0, pDataOUT, 1, pDataIN.Length);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CodigoPrograma(pStCodProg);
            lock (Salidas)
            {
                int count;
                Salidas.TryGetValue(pStCodProg, out count);
                Salidas[pStCodProg] = count + 1;
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                string codigo = CodigoPrograma(pArrPrograma[i] as string);
                int salidas;
                lock (Salidas) { Salidas.TryGetValue(codigo, out salidas); }
                pDataOUT[i] = pStTipUsua + "/" + pStCodUsua + "/" + codigo + "?" + pStParams + "#" + salidas;
            }
        }

        static string CodigoPrograma(string codigo)
        {
            if (string.IsNullOrEmpty(codigo)) { throw new FaultException("The program code is empty"); }
            return codigo;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]).Trim() : "";
            if (sql.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "The statement is empty";
                return 0;
            }
            pDataOUT = new object[] { empresa, sql };
            pStError = "";
            return 1;
        }
    }
}
