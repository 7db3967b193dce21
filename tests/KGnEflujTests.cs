/*
 * Drives the KGnEfluj gateway end to end against a StandInAppServer hosted over net.tcp on a free
 * loopback port, with one host per test because xUnit builds a new instance for each test. Most
 * tests log in through Login and then check return values, out and ref data, and the request lines
 * the server records in its static Lines list. LoginAndRestartServer restarts the host to drop the
 * server session, which drives the reconnect and inactivity paths. Server faults and channel
 * failures surface as COMException, and some casts of non-array arguments surface as
 * InvalidCastException.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KGnEflujBD.Tests
{
    public class KGnEflujTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KGnEfluj gateway = new KGnEfluj();
        private object dataOut;
        private string error;
        private int count;
        private object owner = "";

        public KGnEflujTests()
        {
            // Binding to port 0 lets the OS pick an unused port; the listener is stopped so that
            // StandInAppServer.Start can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Lines is static and shared by every test, so it is emptied under the same lock the
            // server takes when appending; LastLine and the counts then see only this test's
            // calls.
            lock (StandInAppServer.Lines)
            {
                StandInAppServer.Lines.Clear();
            }
            // These names become the server's Providers, which AS_GetProviderNames joins as
            // "Clientes,Empleados".
            host = StandInAppServer.Start(port, "Clientes", "Empleados");
        }

        public void Dispose()
        {
            host.Close();
        }

        private int Login(string user)
        {
            gateway.Set_Appserver("localhost", port.ToString());
            // The server echoes pDataIN as pDataOUT, so dataOut comes back as this same two-item
            // array.
            return gateway.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        private void LoginAndRestartServer(string user)
        {
            Login(user);
            // The new host starts without the old session, whose loggedIn flag was true, and the
            // gateway's channel still points at that closed session; the tests below show which
            // calls recover from this.
            host.Close();
            host = StandInAppServer.Start(port, "Clientes", "Empleados");
        }

        private static string LastLine()
        {
            lock (StandInAppServer.Lines)
            {
                return StandInAppServer.Lines.Last();
            }
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroForAUserAndOneWithTheServersTextForAnEmptyUser()
        {
            Assert.Equal(0, Login("ana"));
            // Login succeeds with 0 and an empty error, and the user and "clave" come back
            // unchanged.
            Assert.Equal(new object[] { "ana", "clave" }, (object[])dataOut);
            Assert.Equal("", error);

            // An empty first item makes the server return 1 and its own error text, which the
            // gateway passes through.
            Assert.Equal(1, Login(""));
            Assert.StartsWith("Usuario vacio", error);
        }

        [Fact]
        public void AppServerReads_ReturnWhatTheServerComputed()
        {
            Login("ana");
            // The calls go through the Midas.IAppServer interface, the one COM callers use.
            Midas.IAppServer appServer = gateway;
            object pars = "p";
            Assert.Equal("Clientes,Empleados", appServer.AS_GetProviderNames());
            // The string "p" reaches the server as a one-item Params array, so the server's result
            // is provider, command and "p" joined by colons.
            Assert.Equal("Clientes:SELECT *:p", appServer.AS_GetRecords("Clientes", -1, out count, 0, "SELECT *", ref pars, ref owner));
            Assert.Equal("Clientes:", appServer.AS_GetParams("Clientes", ref owner));
            Assert.Equal("Clientes:7:2", appServer.AS_RowRequest("Clientes", 7, 2, ref owner));
            Assert.Equal("Clientes:a,b", appServer.AS_DataRequest("Clientes", new object[] { "a", "b" }));
        }

        [Fact]
        public void AppServerWrites_ApplyUpdatesGivesDBNullAndExecuteSetsParams()
        {
            Login("ana");
            // The server returns null, which the gateway hands back as DBNull.Value; the logged 3
            // is the byte array's length.
            Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("Clientes", new byte[3], 0, out count, ref owner));
            Assert.Equal(0, count);
            Assert.Equal("AS_ApplyUpdates Clientes 3 0", LastLine());

            object pars = "";
            gateway.AS_Execute("Clientes", "DELETE", ref pars, ref owner);
            // The server sets Params to "executed " plus the command, and that value comes back
            // through the ref argument.
            Assert.Equal("executed DELETE", pars);

            LoginAndRestartServer("ana");
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => gateway.AS_ApplyUpdates("Clientes", new byte[3], 0, out count, ref owner)).Message);
            // Only the first AS_ApplyUpdates reached a server. The call after the restart failed
            // in the gateway and was not retried.
            Assert.Equal(1, StandInAppServer.Lines.Count(line => line.StartsWith("AS_ApplyUpdates")));
        }

        [Fact]
        public void Generic_ReturnsTheServersCountAndData()
        {
            Login("ana");
            Assert.Equal(2, gateway.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            Login("ana");
            // The server answers with its own DateTime.Now on the same machine, so a one-minute
            // window on either side is enough.
            Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_SendsTheProgramCode()
        {
            Login("ana");
            gateway.ActualizarSalidas("PRG01");
            Assert.Equal("ActualizarSalidas PRG01", LastLine());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathPerProgram()
        {
            Login("ana");
            gateway.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x=1", "A", "ana", out dataOut);
            // Trace: type "A", user "ana", program "P1" and params "x=1" give "/A/ana/P1?x=1", one
            // path per program and in the same order.
            Assert.Equal(new object[] { "/A/ana/P1?x=1", "/A/ana/P2?x=1" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersResult()
        {
            Login("ana");
            Assert.Equal(3, gateway.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_SendsTheCompany()
        {
            Login("ana");
            gateway.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal("AsignaEmpresa EMP01", LastLine());
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheServersResultAndData()
        {
            Login("ana");
            Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);

            LoginAndRestartServer("ana");
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => gateway.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
            // As with AS_ApplyUpdates, EjecutarSQL is not retried after the restart, so the new
            // host logs no second call.
            Assert.Equal(1, StandInAppServer.Lines.Count(line => line.StartsWith("EjecutarSQL")));
        }

        [Fact]
        public void Dispose_ClosesTheChannelSoALaterCallFails()
        {
            Login("ana");
            gateway.Dispose();
            // After Dispose the channel is unusable, and even a call that needs no arguments fails
            // as a COMException.
            Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAsAnArrayAndClearsThemAfterTheCall()
        {
            Login("ana");
            object pars = DBNull.Value;
            gateway.AS_GetRecords("Clientes", -1, out count, 0, null, ref pars, ref owner);
            // DBNull arrives as one item that joins to an empty string, so RecsOut is 1. The null
            // command is logged as "[]", not "null", so the server received an empty string rather
            // than null.
            Assert.Equal("AS_GetRecords Clientes -1 0 [] ", LastLine());
            Assert.Equal(1, count);
            // The server replaced Params with {"written by server"}, but the gateway hands back ""
            // instead.
            Assert.Equal("", pars);

            pars = 5;
            // A scalar 5 travels as a one-item array, giving "Clientes:q:5" and a count of 1.
            Assert.Equal("Clientes:q:5", gateway.AS_GetRecords("Clientes", -1, out count, 0, "q", ref pars, ref owner));
            Assert.Equal(1, count);

            pars = new object[] { 1, 2 };
            // An array passes through as it is: two items give "1,2" and a count of 2.
            Assert.Equal("Clientes:q:1,2", gateway.AS_GetRecords("Clientes", -1, out count, 0, "q", ref pars, ref owner));
            Assert.Equal(2, count);
            Assert.Equal("", pars);
        }

        [Fact]
        public void DBNullGoesAsOneEmptyItem_AndAnotherNonArrayIsACastError()
        {
            Login("ana");
            Assert.Equal("Clientes:", gateway.AS_DataRequest("Clientes", DBNull.Value));
            // DBNull becomes the array {""}, so Generic returns its length, 1, and the echoed data
            // is that array.
            Assert.Equal(1, gateway.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);

            // Any other non-array throws InvalidCastException directly from AS_DataRequest and
            // from Generic.
            Assert.Throws<InvalidCastException>(() => gateway.AS_DataRequest("Clientes", 5));
            Assert.Throws<InvalidCastException>(() => gateway.Generic(5, out dataOut));
            // BuscarPathProgramaArreglo wraps the same cast failure in a COMException whose
            // message begins with the exception's type name.
            var e = Assert.Throws<COMException>(() => gateway.BuscarPathProgramaArreglo(5, "", "", "", out dataOut));
            Assert.StartsWith("System.InvalidCastException", e.Message);
        }

        [Fact]
        public void ServiceFault_ComesBackAsACOMExceptionWithTheServersText()
        {
            // No login is made here, so the server faults the first call and the fault text
            // becomes the COMException message.
            gateway.Set_Appserver("localhost", port.ToString());
            var e = Assert.Throws<COMException>(() => gateway.AS_GetProviderNames());
            Assert.StartsWith("Se requiere iniciar sesion", e.Message);
        }

        [Fact]
        public void Reconnect_RebuildsTheChannelReplaysTheLoginAndRetries()
        {
            object pars = 5;
            LoginAndRestartServer("ana");
            Assert.Equal("Clientes:q:5", gateway.AS_GetRecords("Clientes", -1, out count, 0, "q", ref pars, ref owner));
            // AS_GetRecords recovered by sending the saved login data again: the server logged the
            // same ProgramLogin line twice, once from Login and once from the replay.
            Assert.Equal(2, StandInAppServer.Lines.Count(line => line == "ProgramLogin ana,clave"));
        }

        [Fact]
        public void Reconnect_NotMadeByTheOtherCalls_WhichReportInactivity()
        {
            LoginAndRestartServer("ana");
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => gateway.AS_GetProviderNames()).Message);
            LoginAndRestartServer("ana");
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => gateway.Generic(new object[] { 1 }, out dataOut)).Message);
            LoginAndRestartServer("ana");
            object pars = "";
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => gateway.AS_Execute("Clientes", "q", ref pars, ref owner)).Message);

            LoginAndRestartServer("ana");
            // ProgramLogin on the dropped channel returns 0, but dataOut is 0 and error carries
            // text, so it does not report a fresh session.
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Reconnect_WhenTheReplayedLoginFails_ReportsItsText()
        {
            object pars = 5;
            LoginAndRestartServer("");
            // The replay resends the saved login even though the first login failed, and the
            // server's rejection text comes back in the COMException.
            var e = Assert.Throws<COMException>(() => gateway.AS_GetRecords("Clientes", -1, out count, 0, "q", ref pars, ref owner));
            Assert.StartsWith("Usuario vacio", e.Message);
        }
    }
}
