// Stand-in for the application server behind IKGnEflujWCF, which cannot be had here: no database and
// no real providers; each operation answers from its arguments and writes one line per call.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KGnEflujBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class StandInAppServer : IKGnEflujWCF
    {
        public static string[] Providers = new string[0];
        public static readonly List<string> Lines = new List<string>();

        private bool loggedIn;

        public static ServiceHost Start(int port, params string[] providers)
        {
            Providers = providers;
            var host = new ServiceHost(typeof(StandInAppServer));
            host.AddServiceEndpoint(typeof(IKGnEflujWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var providers = new string[args.Length - 1];
            Array.Copy(args, 1, providers, 0, providers.Length);
            Start(int.Parse(args[0]), providers);
            Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Join(object[] items)
        {
            return items == null ? "" : string.Join(",", items);
        }

        private void Call(string line, bool needsLogin = true)
        {
            lock (Lines)
            {
                Lines.Add(line);
            }
            Console.WriteLine(line);
            if (needsLogin && !loggedIn)
            {
                throw new FaultException("Se requiere iniciar sesion (ProgramLogin) antes de " + line.Split(' ')[0]);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin " + Join(pDataIN), false);
            pDataOUT = pDataIN;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Usuario vacio: falta el usuario en el primer dato del login";
                return 1;
            }
            loggedIn = true;
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", Providers);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords " + ProviderName + " " + Count + " " + Options + " " + (CommandText == null ? "null" : "[" + CommandText + "]") + " " + Join(Params));
            RecsOut = Params.Length;
            var result = ProviderName + ":" + CommandText + ":" + Join(Params);
            Params = new object[] { "written by server" };
            return result;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var delta = Delta as byte[];
            Call("AS_ApplyUpdates " + ProviderName + " " + (delta != null ? delta.Length : Convert.ToString(Delta).Length) + " " + MaxErrors);
            ErrorCount = 0;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest " + ProviderName + " " + Join(Data));
            return ProviderName + ":" + Join(Data);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams " + ProviderName + " " + OwnerData);
            return ProviderName + ":" + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest " + ProviderName + " " + Row + " " + RequestType + " " + OwnerData);
            return ProviderName + ":" + Row + ":" + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute " + ProviderName + " [" + CommandText + "] " + Params);
            Params = "executed " + CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic " + Join(pDataIN));
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo " + Join(pArrPrograma) + " " + pStParams + " " + pStTipUsua + " " + pStCodUsua);
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                pDataOUT[i] = "/" + pStTipUsua + "/" + pStCodUsua + "/" + pArrPrograma[i] + "?" + pStParams;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT " + Join(pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa " + Join(pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL " + Join(pDataIN));
            pDataOUT = pDataIN;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Texto SQL vacio";
                return 1;
            }
            pStError = "";
            return 0;
        }
    }
}
