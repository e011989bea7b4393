using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KEdObDiaBD;
using Midas;
using Xunit;

// The stand-in server keeps its providers and login count in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KEdObDiaBD.Tests
{
    /// <summary>
    /// Drives KEdObDia as the desktop client does, through its two interfaces, against the stand-in
    /// application server hosted in-process on a free localhost port.
    /// </summary>
    public class KEdObDiaTests : IDisposable
    {
        /// <summary>
        /// FreePort runs once per test instance, so each test hosts on a port of its own.
        /// </summary>
        readonly int port = FreePort();
        ServiceHost host;
        readonly KEdObDia server = new KEdObDia();
        readonly IKEdObDia client;
        readonly IAppServer midas;
        /// <summary>
        /// Text that ends the COMException message when a call that is not retried finds the
        /// channel dropped; the tests check only this ending.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KEdObDiaTests()
        {
            host = AppServer.AppServer.Open(port, "dspEmpleados", "dspCargos");
            client = server;
            midas = server;
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // Errors from server.Dispose are swallowed so host.Abort still runs, since
            // Dispose_ClosesTheChannel has already disposed the server. Abort ends the host
            // without waiting on sessions and does nothing to a host a test already closed.
            try { server.Dispose(); } catch (Exception) { }
            host.Abort();
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        int Login(string user, out object dataOut, out string error)
        {
            return client.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        /// <summary>
        /// Signs in as user, then closes the host, which drops the client's channel, and opens a new one on
        /// the same port. Returns the server's login count before the drop.
        /// </summary>
        int LoginAndDropChannel(string user)
        {
            object dataOut;
            string error;
            Login(user, out dataOut, out error);
            // Closing the host drops the client's session. Open then gets no providers, but the
            // provider table is static, so the constructor's dspEmpleados and dspCargos are still
            // found, and the static Logins keeps counting across the reopen.
            host.Close();
            host = AppServer.AppServer.Open(port);
            return AppServer.AppServer.Logins;
        }

        [Fact]
        public void ProgramLogin_ReturnsServerResultDataAndError()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal("", error);

            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Login refused: the user is empty", error);
        }

        [Fact]
        public void ProgramLogin_ServerGone_ReturnsZeroWithFailureText()
        {
            object dataOut;
            string error;
            Login("ana", out dataOut, out error);
            host.Close();

            // With the server gone, the wrapper returns 0, the same code as success, with dataOut
            // the int 0 and a non-empty error.
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void AS_GetRecords_ConvertsArgumentsAndClearsParams()
        {
            int recsOut;
            object ownerData = null;
            object parameters = DBNull.Value;
            // A null CommandText reaches the server as an empty string and DBNull as a one-item
            // array that prints empty, so ownerData reads "/1:", and recsOut echoes Count 5. In
            // every case parameters comes back as "".
            Assert.IsType<byte[]>(midas.AS_GetRecords("dspCargos", 5, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(5, recsOut);
            Assert.Equal("/1:", ownerData);
            Assert.Equal("", parameters);

            // A single value is wrapped in a one-item array (7 gives "1:7"), while an object[]
            // goes unchanged ({"a", 2} gives "2:a|2").
            parameters = 7;
            midas.AS_GetRecords("dspCargos", -1, out recsOut, 0, "q", ref parameters, ref ownerData);
            Assert.Equal("q/1:7", ownerData);
            Assert.Equal("", parameters);

            parameters = new object[] { "a", 2 };
            midas.AS_GetRecords("dspCargos", -1, out recsOut, 0, "q", ref parameters, ref ownerData);
            Assert.Equal("q/2:a|2", ownerData);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_StoresDeltaAndReturnsDBNullForNullResult()
        {
            byte[] packet = Encoding.UTF8.GetBytes("fila 1");
            int errors;
            object ownerData = null;
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("dspEmpleados", packet, 0, out errors, ref ownerData));
            Assert.Equal(0, errors);

            int recsOut;
            object parameters = DBNull.Value;
            Assert.Equal(packet, midas.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "", ref parameters, ref ownerData));

            // Only a byte[] delta is stored; anything else gets an error text and ErrorCount 1.
            Assert.Equal("Delta is not a data packet", midas.AS_ApplyUpdates("dspEmpleados", "x", 0, out errors, ref ownerData));
            Assert.Equal(1, errors);

            // The server may have applied the delta before the channel dropped, so it is not sent again.
            int logins = LoginAndDropChannel("ana");
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(
                () => midas.AS_ApplyUpdates("dspEmpleados", packet, 0, out errors, ref ownerData)).Message);
            // An unchanged login count shows the wrapper neither reconnected nor replayed the
            // login for this call.
            Assert.Equal(logins, AppServer.AppServer.Logins);
        }

        [Fact]
        public void AS_Execute_PassesParamsAndOwnerDataByReference()
        {
            object parameters = 42;
            object ownerData = null;
            midas.AS_Execute("dspCargos", "borrar", ref parameters, ref ownerData);
            Assert.Equal("dspCargos/borrar", parameters);
            Assert.Equal("borrar", ownerData);

            // AS_GetParams returns the stored 42, so the value went out before the ref argument
            // was overwritten.
            Assert.Equal(42, midas.AS_GetParams("dspCargos", ref ownerData));
            Assert.Equal("dspCargos", ownerData);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheServersProviders()
        {
            Assert.Contains("dspEmpleados", ((string)midas.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_DataRequest_And_AS_RowRequest_AnswerFromTheirInput()
        {
            // DBNull arrives as a one-item array ("1:") and an object[] unchanged ("2:x|3").
            Assert.Equal("dspCargos/1:", midas.AS_DataRequest("dspCargos", DBNull.Value));
            Assert.Equal("dspCargos/2:x|3", midas.AS_DataRequest("dspCargos", new object[] { "x", 3 }));

            object ownerData = null;
            Assert.Equal("dspCargos/fila", midas.AS_RowRequest("dspCargos", "fila", 4, ref ownerData));
            Assert.Equal(4, ownerData);
        }

        [Fact]
        public void Generic_SendsDBNullAsOneEmptyString()
        {
            object dataOut;
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "", "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            // The host runs in-process on the test's own clock, so the minute either side only
            // allows for call time.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_And_BuscarPathProgramaArreglo()
        {
            object paths;
            client.BuscarPathProgramaArreglo(new object[] { "NM010" }, "p", "A", "ana", out paths);
            // The count after "#" lives in a static table that outlives each test, so the test
            // compares before with after instead of checking a fixed number.
            string before = (string)((object[])paths)[0];
            client.ActualizarSalidas("NM010");
            client.BuscarPathProgramaArreglo(new object[] { "NM010" }, "p", "A", "ana", out paths);
            Assert.StartsWith("A/ana/NM010?p#", before);
            Assert.NotEqual(before, ((object[])paths)[0]);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersAnswer()
        {
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_And_EjecutarSQL()
        {
            // The company belongs to this session, and EjecutarSQL answers {company, statement}.
            client.AsignaEmpresa(new object[] { "07" });
            object dataOut;
            string error;
            Assert.Equal(1, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "07", "select 1" }, dataOut);
            Assert.Equal("", error);

            // The statement is trimmed, so a single space counts as empty and gives result 0 with
            // the server's error text.
            Assert.Equal(0, client.EjecutarSQL(new object[] { " " }, out dataOut, out error));
            Assert.Equal("The statement is empty", error);

            // The server may have run the statement before the channel dropped, so it is not sent again.
            int logins = LoginAndDropChannel("ana");
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(
                () => client.EjecutarSQL(new object[] { "update 1" }, out dataOut, out error)).Message);
            Assert.Equal(logins, AppServer.AppServer.Logins);
        }

        [Fact]
        public void ServerFault_BecomesCOMExceptionWithItsMessage()
        {
            int recsOut;
            object parameters = "", ownerData = null;
            // The fault's text becomes the COMException message as it is, with nothing added.
            Assert.Equal("Unknown provider: dspNada", Assert.Throws<COMException>(
                () => midas.AS_GetRecords("dspNada", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
            Assert.Equal("The program code is empty", Assert.Throws<COMException>(() => client.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void DroppedChannel_RetryingCallReconnectsAndReplaysLogin()
        {
            int logins = LoginAndDropChannel("ana");
            int recsOut;
            object parameters = "", ownerData = null;
            Assert.IsType<byte[]>(midas.AS_GetRecords("dspCargos", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // One more login shows the call reconnected and replayed the earlier login before it
            // went through.
            Assert.Equal(logins + 1, AppServer.AppServer.Logins);
        }

        [Fact]
        public void DroppedChannel_RefusedReplayedLogin_RaisesCOMExceptionWithServerText()
        {
            // This login was refused, yet it is what the wrapper replays after the drop, and the
            // refusal text becomes the COMException message.
            LoginAndDropChannel("");
            int recsOut;
            object parameters = "", ownerData = null;
            Assert.Equal("Login refused: the user is empty", Assert.Throws<COMException>(
                () => midas.AS_GetRecords("dspCargos", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
        }

        [Fact]
        public void DroppedChannel_NonRetryingCallsRaiseCOMException()
        {
            int logins = LoginAndDropChannel("ana");
            object dataOut;
            // Generic and AS_Execute are not retried after the drop either.
            Assert.EndsWith(Inactividad,
                Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut)).Message);
            object parameters = "", ownerData = null;
            Assert.Throws<COMException>(() => midas.AS_Execute("dspCargos", "", ref parameters, ref ownerData));
            Assert.Equal(logins, AppServer.AppServer.Logins);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Assert.Equal(0, client.GenerarRMT(new object[0]));
            server.Dispose();
            // After Dispose, any call fails with a COMException whose message names the
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.GenerarRMT(new object[0])).Message);
        }
    }
}
