using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmBonifBD.ServiceReference;
using Xunit;

namespace KNmBonifBD.Tests
{
    /// <summary>
    /// Each test runs a real KNmBonif against the stand-in server, opened in this process on a
    /// free loopback port of its own.
    /// </summary>
    public class KNmBonifTests : IDisposable
    {
        /// <summary>
        /// Tests match this with Assert.Contains, so the exception message only has to contain this
        /// text.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado";

        private readonly string port;
        private ServiceHost host;
        private readonly KNmBonif bonif = new KNmBonif();
        private object ownerData;

        public KNmBonifTests()
        {
            // Binding to port 0 makes the system pick an unused loopback port. The listener reads
            // the port number and stops, which frees the port for the service to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = BonusService.BonusService.Open(port);
            bonif.Set_Appserver("localhost", port);
        }

        public void Dispose()
        {
            // Abort ends the host at once and does not wait for open sessions. Restart can replace
            // host, and this disposes whichever host is current.
            host.Abort();
        }

        private int Login(string user, out object[] data, out string error)
        {
            object dataOut;
            int code = bonif.ProgramLogin(new object[] { user }, out dataOut, out error);
            // The cast gives null when KNmBonif hands back something that is not an object[]. For
            // example, with the server gone dataOut is the int 0, so data is null.
            data = dataOut as object[];
            return code;
        }

        private void Login()
        {
            object[] data;
            string error;
            Assert.Equal(0, Login("ana", out data, out error));
        }

        /// <summary>The connection is lost: the server is ended and opened again on the same port.</summary>
        private void Restart()
        {
            // Aborting the host breaks bonif's open session. The new host on the same port lets a
            // reconnect to the same address succeed. It starts with fresh per-session state
            // (company, process), while the static rows survive.
            host.Abort();
            host = BonusService.BonusService.Open(port);
        }

        private object ApplyUpdates(string provider, object[] rows)
        {
            int errorCount;
            // MaxErrors -1, and the test fails unless errorCount is 0. ownerData is the shared
            // field, so its value carries over from one call to the next.
            object result = bonif.AS_ApplyUpdates(provider, rows, -1, out errorCount, ref ownerData);
            Assert.Equal(0, errorCount);
            return result;
        }

        private object[] GetRecords(string provider, ref object parameters, out int recsOut)
        {
            // Count -1 skips the stub's Take, so every matching row comes back. Options 0 and
            // CommandText null are not used by the stub.
            return (object[])bonif.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData);
        }

        [Fact]
        public void ProgramLogin_returns_the_user_or_the_error_text()
        {
            object[] data;
            string error;
            Assert.Equal(0, Login("ana", out data, out error));
            Assert.Equal("ana", data[0]);
            // The stub answers with the user and the session id, hence two items.
            Assert.Equal(2, data.Length);

            Assert.Equal(1, Login("", out data, out error));
            Assert.Equal("Debe indicar el usuario", error);
        }

        [Fact]
        public void AS_GetRecords_wraps_a_scalar_filter_and_reads_all_with_DBNull()
        {
            Login();
            ApplyUpdates("Lectura", new object[] { new object[] { 5, "Ana" }, new object[] { 6, "Luis" } });

            // A scalar 5 is passed. The stub keys on Params[0], so 5 matches only the row {5,
            // "Ana"}. Afterwards parameters is expected to read "".
            object parameters = 5;
            int recsOut;
            object[] records = GetRecords("Lectura", ref parameters, out recsOut);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { 5, "Ana" }, (object[])records[0]);
            Assert.Equal("", parameters);

            // With DBNull the stub's key is null or "", which matches every row, so both rows
            // return.
            parameters = DBNull.Value;
            records = GetRecords("Lectura", ref parameters, out recsOut);
            Assert.Equal(2, recsOut);
            Assert.Equal(2, records.Length);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_returns_DBNull_and_the_rows_are_kept()
        {
            Login();
            // The stub returns null here, so this expects KNmBonif to turn a null result into
            // DBNull.Value.
            Assert.Equal(DBNull.Value, ApplyUpdates("Escritura", new object[] { new object[] { 1, "Eva" }, new object[] { 2, "Juan" } }));

            object parameters = DBNull.Value;
            int recsOut;
            object[] records = GetRecords("Escritura", ref parameters, out recsOut);
            Assert.Equal(new object[] { 1, "Eva" }, (object[])records[0]);
            Assert.Equal(new object[] { 2, "Juan" }, (object[])records[1]);
        }

        [Fact]
        public void Provider_names_params_row_and_data_requests_reach_the_server()
        {
            Login();
            ApplyUpdates("Solicitudes", new object[] { new object[] { 7, "Eva" } });
            // The stub lists every provider with rows, including those of other tests, so this
            // checks membership after splitting on commas.
            Assert.Contains("Solicitudes", ((string)bonif.AS_GetProviderNames()).Split(','));

            object parameters = new object[] { "2026" };
            // The stub stores the parameters of AS_Execute, and AS_GetParams returns the same
            // array.
            bonif.AS_Execute("Solicitudes", "", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "2026" }, (object[])bonif.AS_GetParams("Solicitudes", ref ownerData));

            // The stub returns the first row whose first item equals the sent value 7.
            Assert.Equal(new object[] { 7, "Eva" }, (object[])bonif.AS_RowRequest("Solicitudes", 7, 0, ref ownerData));
            // The stub echoes Data unchanged, so {""} shows what KNmBonif sent in place of DBNull.
            Assert.Equal(new object[] { "" }, (object[])bonif.AS_DataRequest("Solicitudes", DBNull.Value));
        }

        [Fact]
        public void Generic_sends_DBNull_as_an_empty_string()
        {
            Login();
            object dataOut;
            // The stub returns the length of what it received and echoes it: 1 and {""} mean
            // DBNull went out as a one-item array holding "".
            Assert.Equal(1, bonif.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_date()
        {
            Login();
            // The server runs in this process, so both dates come from the same clock. A minute on
            // either side absorbs the call time.
            Assert.InRange(bonif.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_passes_and_a_fault_becomes_COMException_with_its_text()
        {
            Login();
            bonif.ActualizarSalidas("NMBONIF");

            // An empty code makes the stub throw a FaultException. KNmBonif is expected to rethrow
            // it as COMException carrying the fault text.
            COMException ex = Assert.Throws<COMException>(() => bonif.ActualizarSalidas(""));
            Assert.Equal("Debe indicar el código del programa", ex.Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_path_for_each_program()
        {
            Login();
            object paths;
            bonif.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "A", "ana", out paths);
            // The stub builds each path as user type/user code/program.
            Assert.Equal(new object[] { "A/ana/P1", "A/ana/P2" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMT_returns_the_server_count()
        {
            Login();
            Assert.Equal(3, bonif.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_runs_for_the_assigned_company_or_returns_the_error()
        {
            Login();
            // The company is kept per session. EjecutarSQL on the same session returns it
            // alongside the statement.
            bonif.AsignaEmpresa(new object[] { "01" });
            object dataOut;
            string error;
            Assert.Equal(0, bonif.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "01", "SELECT 1" }, (object[])dataOut);

            Assert.Equal(1, bonif.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Debe indicar la sentencia SQL", error);
        }

        [Fact]
        public void Progreso_follows_the_process_that_Procesar_started()
        {
            Login();
            object dataOut;
            string error;
            // Before Procesar the session's step count is -1, so Progreso returns the error code
            // 1.
            Assert.Equal(1, bonif.Progreso(new object[] { "" }, out dataOut, out error));
            Assert.Equal("No hay un proceso en curso", error);

            // Two items set steps to 2 and done to 0.
            Assert.Equal(0, bonif.Procesar(new object[] { "a", "b" }, out dataOut, out error));
            Assert.Equal(new object[] { 2 }, (object[])dataOut);
            // Each Progreso call raises done by one, capped at steps: 1*100/2 = 50, then 2*100/2 =
            // 100. A further call would stay at 100.
            Assert.Equal(50, bonif.Progreso(new object[] { "" }, out dataOut, out error));
            Assert.Equal(new object[] { 1, 2 }, (object[])dataOut);
            Assert.Equal(100, bonif.Progreso(new object[] { "" }, out dataOut, out error));
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            Login();
            bonif.Dispose();
            // After Dispose any call is expected to fail with COMException.
            Assert.Throws<COMException>(() => bonif.BuscarFechaServidor());
        }

        [Fact]
        public void A_lost_connection_is_rebuilt_and_the_call_retried()
        {
            Login();
            ApplyUpdates("Reconexion", new object[] { new object[] { 1, "Ana" } });

            // The host restarts between calls. The row is still found because the rows are static,
            // so this checks that KNmBonif rebuilt the channel and repeated the read.
            Restart();
            object parameters = DBNull.Value;
            int recsOut;
            Assert.Single(GetRecords("Reconexion", ref parameters, out recsOut));

            Restart();
            object dataOut;
            string error;
            // The new session has no process of its own.
            Assert.Equal(1, bonif.Progreso(new object[] { "" }, out dataOut, out error));
        }

        [Fact]
        public void A_timeout_rebuilds_the_connection_but_an_update_or_a_statement_is_not_sent_again()
        {
            // The plain host is swapped for LostReplyService on the same port, which carries out
            // the call and then drops the reply.
            host.Abort();
            host = BonusService.BonusService.Open(port, typeof(LostReplyService));
            bonif.Set_Appserver("localhost", port);
            Login();

            // The update reached the server, but KNmBonif must report the timeout rather than send
            // it again. The single row at the next read proves it was stored once; a resend would
            // leave two.
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => ApplyUpdates("Respuesta perdida", new object[] { new object[] { 1, "Ana" } })).Message);
            object parameters = DBNull.Value;
            int recsOut;
            Assert.Single(GetRecords("Respuesta perdida", ref parameters, out recsOut));

            object dataOut;
            string error;
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => bonif.EjecutarSQL(new object[] { "UPDATE bonos SET valor = valor + 1" }, out dataOut, out error)).Message);
            // Statements counts each EjecutarSQL that reached the server. Only this test uses
            // LostReplyService, so 1 means the statement was not resent.
            Assert.Equal(1, LostReplyService.Statements);
        }

        [Fact]
        public void A_lost_connection_without_retry_reports_the_inactivity_message()
        {
            Login();
            Restart();
            object dataOut;
            // Generic is expected to throw with the inactivity text after the restart instead of
            // being retried.
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => bonif.Generic(new object[] { 1 }, out dataOut)).Message);
        }

        [Fact]
        public void A_reconnect_logs_in_again_with_the_saved_login_data()
        {
            object[] data;
            string error;
            // The empty user fails with code 1, not asserted. This test relies on KNmBonif keeping
            // that login data anyway.
            Login("", out data, out error);
            Restart();
            object parameters = DBNull.Value;
            int recsOut;
            // The reconnect repeats the saved login with the empty user. The server rejects it,
            // and its error text surfaces as the COMException message.
            COMException ex = Assert.Throws<COMException>(() => GetRecords("Reconexion", ref parameters, out recsOut));
            Assert.Equal("Debe indicar el usuario", ex.Message);
        }

        [Fact]
        public void With_the_server_gone_login_and_process_report_the_error_instead_of_throwing()
        {
            KNmBonif other = new KNmBonif();
            other.Set_Appserver("localhost", port);
            Login();
            object dataOut;
            string error;
            // other starts a process while the server is still up, so Procesar later runs on a
            // KNmBonif that had a working session.
            other.Procesar(new object[] { "a" }, out dataOut, out error);
            host.Abort();

            // With no server, login is expected to return 0 with dataOut 0 and a non-empty error
            // instead of throwing.
            Assert.Equal(0, bonif.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);

            // Procesar is expected to report the failure the same way.
            Assert.Equal(0, other.Procesar(new object[] { "a" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }
    }

    /// <summary>
    /// The stand-in server, but the reply to an update or a SQL statement is lost after the server
    /// has carried it out: its connection is dropped, which Mono reports to the caller as a timeout.
    /// </summary>
    public class LostReplyService : BonusService.BonusService, IBonusServiceWcf
    {
        public static int Statements;

        /// <summary>
        /// The class re-implements IBonusServiceWcf, so WCF dispatches to these new methods even
        /// though the base methods are not virtual.
        /// </summary>
        public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result = base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            // The channel is aborted only after the base call has stored the rows, so the update
            // takes effect and only its reply is lost.
            OperationContext.Current.Channel.Abort();
            return result;
        }

        public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            // The count goes up before the base call, so statements the stub rejects are counted
            // too.
            Statements++;
            int result = base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
            OperationContext.Current.Channel.Abort();
            return result;
        }
    }
}
