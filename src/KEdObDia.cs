/*
 * Wraps a session-based WCF service behind a COM-visible class, so COM clients can call it through
 * the Midas IAppServer provider interface and through IKEdObDia. Each public method unpacks
 * variant arguments into object arrays, forwards the call over the channel held in com, and turns
 * WCF exceptions into COMException so COM callers see an ordinary error. Set_Appserver must be
 * called before anything else, because it creates that channel. ProgramLogin keeps its input so
 * that InicializaServer can rebuild the channel and log in again. Several provider calls use that
 * path to retry once after a communication failure, while the others pass every failure straight
 * back.
 */
using System;
using KactusDiscovery;
using KEdObDiaBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;

namespace KEdObDiaBD
{
    /// <summary>
    /// The fixed Guid and ProgId are what COM clients register and bind against. AutoDual also
    /// builds a class interface from the public members, so callers can bind early or late.
    /// </summary>
    [ProgId("KEdObDiaBD.KEdObDia")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C8E6F4F7-783D-4FB2-8176-1BB897F89FDF")]
    public class KEdObDia: IKEdObDia, IAppServer, IDisposable
    {
        /// <summary>
        /// This is null until Set_Appserver runs. Every forwarding method uses it without a check,
        /// so a call made earlier ends in a COMException built from a NullReferenceException.
        /// </summary>
        IKEdObDiaWCF com;
        /// <summary>
        /// Appended after the exception type name for communication and timeout failures, telling
        /// the user that the idle time was exceeded and to sign in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Holds the last input passed to ProgramLogin; InicializaServer replays it unchanged to
        /// log in on a fresh channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These receive the outputs of a replayed login; g_Txterror becomes the message of the
        /// COMException thrown when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver so InicializaServer can reconnect to the same endpoint.
        /// </summary>
        string g_host;
        string g_port;


        /// <summary>
        /// This method never retries, since the server may have applied the delta before the failure.
        /// Both communication failures and timeouts are returned to the client as COM errors.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is replaced by DBNull.Value, so the COM caller receives a Null
                // variant rather than an empty one.
                object lbdata = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lbdata == null) { return System.DBNull.Value; }
                return lbdata;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // The type name and the fixed message are joined with no separator here, unlike
                // the later methods, which put two spaces between them.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Normalises the inputs and forwards the request. On a communication failure or a timeout
        /// it rebuilds the session through InicializaServer and sends the same request once more.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            // A DBNull Params becomes "" and is then wrapped below, so the service receives { ""
            // }. An object[] such as { 5, "A" } is passed as is, and any other value, e.g. the
            // string "X", is sent as { "X" }.
            if (Params is System.DBNull) { Params = ""; }

            Object[] lbparams;
            if (Params is object[] && !(Params is System.DBNull))
            {
                lbparams = (Object[])Params;
            }
            else
            {
                lbparams = new Object[1];
                lbparams[0] = Params;
            }
            try
            {
                object lbdata = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lbparams, ref OwnerData);
                // Params is reset to "" after the call, so the caller never sees parameter values
                // the service returned in lbparams.
                Params = "";
                return lbdata;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // The retried call sits outside the try, so a second failure reaches the COM
                // caller unwrapped. A login failure inside InicializaServer surfaces as the
                // COMException it throws.
                InicializaServer();
                object lbdata = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lbparams, ref OwnerData);
                Params = "";
                return lbdata;
            }
            catch (TimeoutException)
            {
                // Timeouts take the same reconnect-and-retry path here, whereas AS_DataRequest and
                // the other retrying methods report a timeout as an error.
                InicializaServer();
                object lbdata = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lbparams, ref OwnerData);
                Params = "";
                return lbdata;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] lbDatos;
            // A non-DBNull Data is cast to Object[] before the try, so a value that is not an
            // array escapes as an InvalidCastException instead of a COMException. DBNull is sent
            // as { "" }.
            if (!(Data is System.DBNull))
            {
                lbDatos = (Object[])Data;
            }
            else
            {
                lbDatos = new Object[1];
                lbDatos[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lbDatos);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures trigger the reconnect and single retry; timeouts are
                // reported with the fixed message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lbDatos);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same reconnect-and-retry-once handling as AS_DataRequest, and the same holds for
        /// AS_GetParams and AS_RowRequest. The retried call is outside the try, so a second failure
        /// is not converted to COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication failures are neither retried nor prefixed here; only the
                // exception's own message is passed on.
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so whatever was passed, even input that fails, is what
                // InicializaServer replays later.
                g_data_in = p_data_in;
                // p_data_in must be an object array. Anything else is caught below and rethrown as
                // a COMException carrying only the cast error's message.
                Object[] lbDatos = (Object[])p_data_in;
                Object[] ppDataOUT;
                int lnresult = com.ProgramLogin(lbDatos, out ppDataOUT, out p_txtError);
                p_data_out = ppDataOUT;
                return lnresult;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication failures and timeouts do not throw here. The method returns 0,
                // sets p_data_out to 0 and puts the exception message in p_txtError.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;

            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Replays the saved login on the new channel. Only a result of 1 is treated as a
            // failed login and raised as a COMException with the returned error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }

        public void Set_Appserver(string host, string port)
        {
            // Stored before the channel is replaced, so InicializaServer always reconnects to the
            // endpoint of the most recent call.
            g_host = host;
            g_port = port;
            // Each call aborts the channel it replaces. Reconnects made by InicializaServer also
            // go through here.
            if (com != null) { ((IClientChannel)com).Abort(); }
            com = new ServiceWrapper<IKEdObDiaWCF>(host, port).Channel;
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] lbDatosIN;
            // DBNull input is sent as { "" }. Any other non-array value fails the cast before the
            // try and reaches the caller as an InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                lbDatosIN = new Object[1];
                lbDatosIN[0] = "";
            }
            else
            {
                lbDatosIN = (Object[])pDataIN;
            }
             
            try
            {
                
                object[] lbDatosOUT;
                int lnresult = com.Generic(lbDatosIN, out lbDatosOUT);
                pDataOUT = lbDatosOUT;
                return lnresult;

            }

            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Generic never retries; communication failures and timeouts are reported with the
                // inactivity message.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This and the remaining service calls make one attempt only, and every failure becomes a
        /// COMException. Type name and message are separated by two spaces, e.g.
        /// "System.TimeoutException  " followed by the fixed text.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }

            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }

            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName  + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName  + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + "  " +  ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object array. The cast is inside the try, so any other
                // value reaches the caller as a COMException naming InvalidCastException.
                Object[] lbDatos = (Object[])pArrPrograma;
                object[] lbpDataOUT;

                com.BuscarPathProgramaArreglo(lbDatos, pStParams, pStTipUsua, pStCodUsua, out lbpDataOUT);
                pDataOUT = lbpDataOUT;

            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName +"  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] lbDatos = (Object[])pDataIN;
                return com.GenerarRMT(lbDatos);
            }

            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] lbDatos = (Object[])pDataIN;
                com.AsignaEmpresa(lbDatos);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName  + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName  + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this never retries, since the server may have run the statement
        /// before the failure.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] lbDatos = (Object[])pDataIN;
                object[] lbpDataOUT;

                int lnresult = com.EjecutarSQL(lbDatos, out lbpDataOUT, out pStError);
                pDataOUT = lbpDataOUT;
                return lnresult;
            }

            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted WCF channel throws if closed, so it is aborted; otherwise Close ends
                // the session normally.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }

        }
    }
}
