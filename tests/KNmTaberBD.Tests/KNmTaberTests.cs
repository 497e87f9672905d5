/*
 * The fixture is one static Servidor on a free port, shared by every test, so its provider store
 * and its session list outlive each test. xUnit builds a fresh class instance for each test, and
 * the constructor points that instance's KNmTaber at the server. A typical test logs in through
 * Ingresar, calls a member, drops the sessions and calls again, then checks either the retried
 * answer or the COMException that replaces it. Because the store is shared, each test that writes
 * providers uses a name no other test writes.
 */
using System;
using System.Runtime.InteropServices;
using KNmTaberBD.AppServer;
using Xunit;

namespace KNmTaberBD.Tests
{
    /// <summary>
    /// Each test drives KNmTaber as the desktop client does, against the application-server stand-in
    /// started in-process. Servidor.Cortar drops every open session, so that the reconnect paths run.
    /// Only the Dispose test disposes: after one failed call on a dropped session the channel is still
    /// Opened, and Close on it throws.
    /// </summary>
    public class KNmTaberTests
    {
        /// <summary>
        /// Text a COMException is expected to carry when a call finds its session dropped and is
        /// not retried, as with Generic; the AS_Execute failure must not contain it.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado";
        /// <summary>
        /// Static, so one listener serves every test in the run; sessions of earlier tests stay
        /// open on it, since only the Dispose test disposes.
        /// </summary>
        static readonly Servidor servidor = new Servidor(0);
        readonly KNmTaber taber = new KNmTaber();
        /// <summary>
        /// Receptacles for out and ref arguments; ownerData starts null in each test, and the
        /// server's log shows it as null.
        /// </summary>
        object salida;
        string error;
        object ownerData;
        int cuenta;

        public KNmTaberTests()
        {
            // The name must match the path the server accepts; any other path gets an
            // EndpointNotFound framing fault, which the first test relies on.
            taber.Set_Appserver("localhost:" + servidor.Puerto, "KNmTaberWCF");
        }

        void Ingresar()
        {
            // The server accepts any non-empty first element as the user and keeps it for the
            // session; the second element is never read there.
            Assert.Equal(0, taber.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
        }

        [Fact]
        public void SetAppserver_ConectaAlServicioNombrado()
        {
            Ingresar();
            Assert.Equal(new object[] { "ana" }, (object[])salida);
            // The server answers this via with an EndpointNotFound fault, yet ProgramLogin is
            // expected to return 0 and put the failing address in error.
            taber.Set_Appserver("localhost:" + servidor.Puerto, "Otro");
            Assert.Equal(0, taber.ProgramLogin(new object[] { "ana" }, out salida, out error));
            Assert.Contains("net.tcp://localhost:" + servidor.Puerto + "/Otro", error);
        }

        [Fact]
        public void ProgramLogin_DevuelveCodigoDatosYError()
        {
            // An empty name is refused with code 1 and the server's text handed back in error, not
            // thrown.
            Assert.Equal(1, taber.ProgramLogin(new object[] { "" }, out salida, out error));
            Assert.Equal("Usuario no indicado", error);
            Ingresar();
            Assert.Equal(new object[] { "ana" }, (object[])salida);
            Assert.Equal("", error);
            // A bare string instead of an array is expected to throw COMException rather than
            // return a code.
            Assert.Throws<COMException>(() => taber.ProgramLogin("ana", out salida, out error));
            servidor.Cortar();
            // On a dropped session ProgramLogin is expected to return 0, with 0 as the data and a
            // message in error, instead of throwing.
            Assert.Equal(0, taber.ProgramLogin(new object[] { "ana" }, out salida, out error));
            Assert.Equal(0, salida);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Generic_EnviaElArregloYDBNullComoVacio()
        {
            Ingresar();
            Assert.Equal(2, taber.Generic(new object[] { "a", 7 }, out salida));
            Assert.Equal(new object[] { "a", 7 }, (object[])salida);
            // DBNull is expected to go out as a one-element array holding an empty string, so the
            // server echoes {""} and counts 1.
            Assert.Equal(1, taber.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
            servidor.Cortar();
            // Generic is expected not to reconnect: after Cortar the call throws with the
            // inactivity text.
            COMException ex = Assert.Throws<COMException>(() => taber.Generic(new object[] { "a" }, out salida));
            Assert.Contains(Inactividad, ex.Message);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Ingresar();
            // Server and test share one process and clock, so a minute either side is enough slack
            // for the round trip.
            Assert.InRange(taber.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_EnviaElPrograma()
        {
            Ingresar();
            taber.ActualizarSalidas("P001");
            // UltimaLlamada quotes strings and braces arrays, so the program code shows as "P001".
            Assert.Equal("ActualizarSalidas(\"P001\")", servidor.UltimaLlamada);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_EnviaProgramasParametrosYUsuario()
        {
            Ingresar();
            taber.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x=1", "A", "U7", out salida);
            // The log lists only the non-out arguments; the answer holds one path per program,
            // each followed by the parameters after a question mark.
            Assert.Equal("BuscarPathProgramaArreglo({\"P1\", \"P2\"}, \"x=1\", \"A\", \"U7\")", servidor.UltimaLlamada);
            Assert.Equal(new object[] { "/programas/P1?x=1", "/programas/P2?x=1" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveElNumeroDelServidor()
        {
            Ingresar();
            // The server answers with the array's length, so three items give 3.
            Assert.Equal(3, taber.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_EnviaLaEmpresa()
        {
            Ingresar();
            taber.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal("AsignaEmpresa({\"E01\"})", servidor.UltimaLlamada);
        }

        [Fact]
        public void EjecutarSQL_DevuelveCodigoYReintentaTrasReconectar()
        {
            Ingresar();
            // An empty statement is refused by the server with code 1 and its text in error.
            Assert.Equal(1, taber.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia vacía", error);
            servidor.Cortar();
            // A new server session refuses every call before a login, so getting the echo back
            // with code 0 shows the client logged in again before retrying.
            Assert.Equal(0, taber.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
        }

        [Fact]
        public void ASApplyUpdates_DevuelveDBNullYReintenta()
        {
            Ingresar();
            servidor.Cortar();
            // The server returns null for this call, which the client is expected to pass back as
            // DBNull; the read below shows the retry still stored the rows.
            Assert.Equal(DBNull.Value, taber.AS_ApplyUpdates("Pedidos", new object[] { 1, 2 }, 0, out cuenta, ref ownerData));
            Assert.Equal(0, cuenta);
            object parametros = "";
            Assert.Equal(new object[] { 1, 2 }, (object[])taber.AS_GetRecords("Pedidos", -1, out cuenta, 0, "", ref parametros, ref ownerData));
        }

        [Fact]
        public void ASGetRecords_NormalizaArgumentosYReintenta()
        {
            Ingresar();
            taber.AS_ApplyUpdates("Facturas", new object[] { "F1", "F2", "F3" }, 0, out cuenta, ref ownerData);
            object parametros = DBNull.Value;
            // DBNull parameters and a null command are expected to reach the server as {""} and an
            // empty string, and three stored rows give a count of 3.
            Assert.Equal(new object[] { "F1", "F2", "F3" }, (object[])taber.AS_GetRecords("Facturas", -1, out cuenta, 0, null, ref parametros, ref ownerData));
            Assert.Equal(3, cuenta);
            // The log lists ProviderName, Count, Options, CommandText, Params and OwnerData in
            // order; the out RecsOut is left out.
            Assert.Equal("AS_GetRecords(\"Facturas\", -1, 0, \"\", {\"\"}, null)", servidor.UltimaLlamada);
            parametros = new object[] { 1, "a" };
            taber.AS_GetRecords("Facturas", -1, out cuenta, 0, "", ref parametros, ref ownerData);
            Assert.Equal("AS_GetRecords(\"Facturas\", -1, 0, \"\", {1, \"a\"}, null)", servidor.UltimaLlamada);
            parametros = 5;
            servidor.Cortar();
            // After Cortar this call is retried; a scalar 5 is expected to go out as {5}, and the
            // ref parameters to come back as an empty string.
            taber.AS_GetRecords("Facturas", -1, out cuenta, 0, "WHERE", ref parametros, ref ownerData);
            Assert.Equal("AS_GetRecords(\"Facturas\", -1, 0, \"WHERE\", {5}, null)", servidor.UltimaLlamada);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void ASDataRequest_EnviaDBNullComoVacioYReintenta()
        {
            Ingresar();
            // DBNull is expected to reach the server as {""}, which it echoes unchanged.
            Assert.Equal(new object[] { "" }, (object[])taber.AS_DataRequest("Clientes", DBNull.Value));
            servidor.Cortar();
            Assert.Equal(new object[] { 1, "x" }, (object[])taber.AS_DataRequest("Clientes", new object[] { 1, "x" }));
        }

        [Fact]
        public void ASGetProviderNames_DevuelveLosProveedoresYReintenta()
        {
            Ingresar();
            taber.AS_ApplyUpdates("Bodegas", new object[] { 1 }, 0, out cuenta, ref ownerData);
            servidor.Cortar();
            // Other tests add their own providers to the shared store, so only membership is
            // checked, not the whole list.
            Assert.Contains("Bodegas", ((string)taber.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void ASGetParams_DevuelveLosParametrosYReintenta()
        {
            Ingresar();
            object parametros = new object[] { 7 };
            ownerData = "dueño";
            // AS_Execute stores the command and parameters under "Ordenes", so the retried
            // AS_GetParams reads {7} back, and OwnerData comes back as sent.
            taber.AS_Execute("Ordenes", "UPDATE", ref parametros, ref ownerData);
            servidor.Cortar();
            Assert.Equal(new object[] { 7 }, (object[])taber.AS_GetParams("Ordenes", ref ownerData));
            Assert.Equal("dueño", ownerData);
        }

        [Fact]
        public void ASRowRequest_DevuelveLaFilaYReintenta()
        {
            Ingresar();
            servidor.Cortar();
            // The server echoes the row, so the retried call returns the string that was sent.
            Assert.Equal("fila", taber.AS_RowRequest("Clientes", "fila", 1, ref ownerData));
        }

        [Fact]
        public void ASExecute_NoReintentaTrasUnaFallaDeComunicacion()
        {
            Ingresar();
            object parametros = new object[] { 1 };
            taber.AS_Execute("Envios", "INSERT", ref parametros, ref ownerData);
            servidor.Cortar();
            parametros = new object[] { 2 };
            // AS_Execute is expected not to retry and to fail without the inactivity text;
            // AS_GetParams still giving {1} shows the DELETE with {2} never reached the server.
            COMException ex = Assert.Throws<COMException>(() => taber.AS_Execute("Envios", "DELETE", ref parametros, ref ownerData));
            Assert.DoesNotContain(Inactividad, ex.Message);
            Assert.Equal(new object[] { 1 }, (object[])taber.AS_GetParams("Envios", ref ownerData));
        }

        [Fact]
        public void FallaDelServidor_EsCOMExceptionConSuTexto()
        {
            // No login has happened on this session, so the server refuses the call with a fault,
            // and the COMException must carry exactly that fault's text.
            COMException ex = Assert.Throws<COMException>(() => taber.BuscarFechaServidor());
            Assert.Equal("No hay una sesión iniciada: llame primero a ProgramLogin", ex.Message);
            Ingresar();
            object parametros = "";
            // Reading a provider that nothing has written makes the server throw, and that text is
            // expected verbatim.
            ex = Assert.Throws<COMException>(() => taber.AS_GetRecords("Inexistente", -1, out cuenta, 0, "", ref parametros, ref ownerData));
            Assert.Equal("Proveedor desconocido: Inexistente", ex.Message);
        }

        [Fact]
        public void InicializaServer_LoginRepetidoRechazadoEsCOMException()
        {
            Assert.Equal(1, taber.ProgramLogin(new object[] { "" }, out salida, out error));
            servidor.Cortar();
            // The only server path giving this message is a login with an empty name, so the
            // reconnect behind EjecutarSQL is expected to replay the refused login and raise its
            // error as a COMException.
            COMException ex = Assert.Throws<COMException>(() => taber.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal("Usuario no indicado", ex.Message);
        }

        [Fact]
        public void Dispose_CierraLaSesionOAbortaElCanalFallado()
        {
            Ingresar();
            // Sessions left open by earlier tests count too, so the check is relative; the server
            // drops the session before answering the end record, so the count has already fallen
            // when Dispose returns.
            int abiertas = servidor.Sesiones;
            taber.Dispose();
            Assert.Equal(abiertas - 1, servidor.Sesiones);
            KNmTaber fallado = new KNmTaber();
            fallado.Set_Appserver("localhost:" + servidor.Puerto, "KNmTaberWCF");
            Assert.Equal(0, fallado.ProgramLogin(new object[] { "ana" }, out salida, out error));
            servidor.Cortar();
            // The first call finds the session gone; the second faults the channel.
            fallado.ProgramLogin(new object[] { "ana" }, out salida, out error);
            fallado.ProgramLogin(new object[] { "ana" }, out salida, out error);
            // Passes only if Dispose does not throw on the faulted channel.
            fallado.Dispose();
        }
    }
}
