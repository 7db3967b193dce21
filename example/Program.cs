using System;
using System.Runtime.InteropServices;
using KGnEflujBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var gateway = new KGnEfluj();
            try
            {
                // The address must be set before ProgramLogin. If AS_GetRecords later has to
                // reconnect, it replays this login.
                gateway.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                var login = gateway.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                Console.WriteLine("AS_GetProviderNames: " + gateway.AS_GetProviderNames());
                int recsOut;
                // DBNull goes to the server as one empty parameter. After the call, pars holds an
                // empty string rather than anything the server wrote.
                object pars = DBNull.Value;
                object ownerData = "";
                var records = gateway.AS_GetRecords(args[3], -1, out recsOut, 0, "SELECT 1", ref pars, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + records + " (" + recsOut + ")");
                Console.WriteLine("BuscarFechaServidor: " + gateway.BuscarFechaServidor());
            }
            catch (COMException e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Runs even after a failed call. It closes the channel, so any later call on this
                // gateway throws COMException.
                gateway.Dispose();
            }
        }
    }
}
