// Stand-in for the bonus application server: a WCF service written from the contract
// ServiceReference.IBonusServiceWcf alone, so that KNmBonif can run against it. Its answers are
// computed from what it is sent; it is not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmBonifBD.ServiceReference;

namespace BonusService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class BonusService : IBonusServiceWcf
    {
        // Kept for all sessions: the rows and the parameters of each provider.
        private static readonly Dictionary<string, List<object[]>> rows = new Dictionary<string, List<object[]>>();
        private static readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        // Kept per session: the company and a running process.
        private object company;
        private int steps = -1;
        private int done;

        public static void Main(string[] args)
        {
            ServiceHost host = Open(args[0]);
            Console.WriteLine("Servidor de bonificaciones escuchando en net.tcp://localhost:{0}/IBonusServiceWcf", args[0]);
            Console.WriteLine("Pulse Enter para terminar.");
            // Without a console to read from (started in the background) it runs until it is ended.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        /// <summary>Opens the service on the given port of this machine.</summary>
        public static ServiceHost Open(string port)
        {
            return Open(port, typeof(BonusService));
        }

        /// <summary>Opens the given service type, this one or a subclass, on the given port.</summary>
        public static ServiceHost Open(string port, Type service)
        {
            ServiceHost host = new ServiceHost(service);
            KnownTypesSerializerBehavior.Apply(host.AddServiceEndpoint(typeof(IBonusServiceWcf),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IBonusServiceWcf"));
            host.Open();
            return host;
        }

        private static void Log(string operation, object first)
        {
            object[] items = first as object[];
            Console.WriteLine("{0} {1}", operation, items == null ? first : "{ " + string.Join(", ", items) + " }");
        }

        private static List<object[]> Rows(string provider)
        {
            List<object[]> list;
            if (!rows.TryGetValue(provider, out list))
                rows[provider] = list = new List<object[]>();
            return list;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName);
            lock (rows)
                Rows(ProviderName).AddRange(((object[])Delta).Cast<object[]>());
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName);
            object key = Params != null && Params.Length > 0 ? Params[0] : null;
            object[] found;
            lock (rows)
                found = Rows(ProviderName).Where(r => key == null || "".Equals(key) || Equals(r[0], key)).ToArray<object>();
            if (Count >= 0)
                found = found.Take(Count).ToArray();
            RecsOut = found.Length;
            return found;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames", null);
            lock (rows)
                return string.Join(",", rows.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            object found;
            lock (rows)
                parameters.TryGetValue(ProviderName, out found);
            return found;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName);
            lock (rows)
                return Rows(ProviderName).FirstOrDefault(r => Equals(r[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName);
            lock (rows)
                parameters[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            object user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] : null;
            if (user == null || "".Equals(user))
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar el usuario";
                return 1;
            }
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor", null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Debe indicar el código del programa");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            string sql = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(sql))
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar la sentencia SQL";
                return 1;
            }
            pDataOUT = new object[] { company, sql };
            pStError = "";
            return 0;
        }

        public int Procesar(object[] pDatain, out object[] pDataOut, out string pStError)
        {
            Log("Procesar", pDatain);
            steps = pDatain.Length;
            done = 0;
            pDataOut = new object[] { steps };
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDatain, out object[] pDataOut, out string pStError)
        {
            Log("Progreso", pDatain);
            if (steps < 0)
            {
                pDataOut = new object[0];
                pStError = "No hay un proceso en curso";
                return 1;
            }
            done = Math.Min(done + 1, steps);
            pDataOut = new object[] { done, steps };
            pStError = "";
            return done * 100 / steps;
        }
    }
}
