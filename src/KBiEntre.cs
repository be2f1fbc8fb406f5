/*
 * Exposes the remote service to COM clients by forwarding each call to a WCF channel of type
 * IKBiEntreWCF. Set_Appserver builds that channel from a host and port and has to run first,
 * normally followed by ProgramLogin, whose input is kept so the session can be replayed. Methods
 * turn COM variants such as DBNull or a lone value into the object[] the contract expects, call
 * the channel, and turn failures into COMException. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL
 * reconnect and retry once after a communication failure or timeout, and AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest do so after a communication failure only.
 * Dispose closes or aborts the channel.
 */
using System;
using KBiEntreBD.ServiceReference;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KBiEntreBD
{
    /// <summary>
    /// AutoDual gives COM callers a class interface usable by early binding and by late binding
    /// through IDispatch; clients register and create the object by the fixed Guid and ProgId.
    /// </summary>
    [ComVisible(true), Guid("84EEBA4F-6E52-49EE-8C6A-3C61887ECA46"), ProgId("KBiEntreBD.KBiEntre"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiEntre : IKBiEntre, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy to the remote service, cast to IClientChannel when it has to be aborted or closed.
        /// Remote calls dereference it inside their try blocks, so a call before Set_Appserver
        /// raises a NullReferenceException that the catch-all clauses wrap in a COMException.
        /// </summary>
        IKBiEntreWCF com;

        /// <summary>
        /// Appended to the exception type name in most COMExceptions for timeouts and communication
        /// failures that are not retried; the AS_ methods and Generic join the two with no
        /// separator, the remaining methods with two spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KBiEntre()
        {
        }

        /// <summary>
        /// Set at the start of ProgramLogin, before the cast and the remote call, so it holds the
        /// last input even when that login failed.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of the replayed login; only g_Txterror is read, as the
        /// text of the exception InicializaServer throws.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Recovers a lost session by opening a fresh channel to the stored endpoint and logging in
        /// again with the stored input; a result of 1 is treated as failure. ProgramLogin returns 0
        /// instead of throwing on a communication failure or timeout, so a login that cannot reach
        /// the server does not stop the caller's single retry, which then fails on its own.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // g_data_in only holds what the last ProgramLogin call stored. Before any login it is
            // null, and null is what is sent.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Raised inside the caller's catch block, so it goes straight to the COM client;
                // the sibling catch clauses of that try do not catch it.
                throw new COMException(g_Txterror);
            }
        }


        /// <summary>
        /// Must be called before any other member, because com stays null until then. Each call
        /// aborts the previous channel, often faulted, and replaces it. The two values are kept so
        /// InicializaServer can rebuild the same endpoint after a connection loss.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }

            this.com = new ServiceWrapper<IKBiEntreWCF>(host, port).Channel;

        }

        /// <summary>
        /// A null result is returned as DBNull.Value, which COM interop marshals as a Null variant
        /// rather than Empty. After a communication failure or timeout the session is rebuilt and
        /// the call sent once more; an exception from that retry leaves the method unwrapped,
        /// because sibling catch clauses do not handle exceptions thrown inside another catch.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object retorno;
            try
            {
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null) { return DBNull.Value; }
                else { return retorno; }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause has to stay
                // ahead of the next one; swapped, a server-side fault would trigger a reconnect
                // and a resend instead of being reported.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null) { return DBNull.Value; }
                else { return retorno; }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null) { return DBNull.Value; }
                else { return retorno; }
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call: a null CommandText becomes an empty
        /// string, and Params is always sent as an array. For example DBNull becomes "" and then {
        /// "" }, a single value 5 becomes { 5 }, and an object[] is sent as it is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }
            object[] parametros;
            if (Params is object[])
            { parametros = (object[])Params; }
            else
            { parametros = new object[] { Params }; }

            object retorno;
            try
            {
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // The caller's Params is set to an empty string after the call; what the service
                // returns through parametros is not handed back to it.
                Params = "";
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[], and DBNull is sent as { "" }. The cast runs outside
        /// the try, so any other type reaches the caller as an InvalidCastException rather than a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;

            if (!(Data is DBNull))
            { datos = (object[])Data; }
            else
            {
                datos = new object[] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// There are no arguments to convert, and the result is returned as the service sends it,
        /// null included, with no DBNull mapping.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference to the service, and the result is returned without null
        /// mapping.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as given, with no array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication failure is reported with its own message, unlike the
        /// AS_ methods above that retry.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// p_data_in must be an object[], and any other value ends in a COMException from the
        /// catch-all. On a communication failure or timeout this does not throw: it returns 0, sets
        /// p_data_out to the boxed integer 0 and p_txtError to the exception text, so a 0 result
        /// alone does not show the login reached the server.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] datosIN = (object[])p_data_in;
                object[] datosOUT;
                int iRes = this.com.ProgramLogin(datosIN, out datosOUT, out p_txtError);
                p_data_out = datosOUT;
                return iRes;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as { "" }; any other value must be an object[], and since the cast is
        /// outside the try a wrong type surfaces as an InvalidCastException. Communication failures
        /// and timeouts both become COMExceptions carrying Message, with no reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datosIN;
            if (pDataIN is DBNull)
            {
                datosIN = new object[] { "" };
            }
            else
            { datosIN = (object[])pDataIN; }
            try
            {
                object[] datos;
                int iRes = this.com.Generic(datosIN, out datos);
                pDataOUT = datos;
                return iRes;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This and the methods after it, up to AsignaEmpresa, never reconnect; any failure other
        /// than a fault is reported as the type name, two spaces and either Message or the
        /// exception text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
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
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a pArrPrograma that is not an object[] becomes
                // a COMException through the catch-all.
                object[] datosIN = (object[])pArrPrograma;
                object[] datosOUT;
                this.com.BuscarPathProgramaArreglo(datosIN, pStParams, pStTipUsua, pStCodUsua, out datosOUT);
                pDataOUT = datosOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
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
                object[] datosIN = (object[])pDataIN;
                return this.com.GenerarRMT(datosIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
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
                object[] datosIN = (object[])pDataIN;
                this.com.AsignaEmpresa(datosIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The input is cast again in each retry branch because datosIN is scoped to the try block.
        /// A non-array input fails inside the try and becomes a COMException through the catch-all,
        /// without any retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] datosIN = (object[])pDataIN;
                object[] datosOUT;
                int iRes = this.com.EjecutarSQL(datosIN, out datosOUT, out pStError);
                pDataOUT = datosOUT;
                return iRes;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] datosIN = (object[])pDataIN;
                object[] datosOUT;
                int iRes = this.com.EjecutarSQL(datosIN, out datosOUT, out pStError);
                pDataOUT = datosOUT;
                return iRes;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] datosIN = (object[])pDataIN;
                object[] datosOUT;
                int iRes = this.com.EjecutarSQL(datosIN, out datosOUT, out pStError);
                pDataOUT = datosOUT;
                return iRes;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted channel would throw, so a faulted one is aborted instead; a null
        /// channel, before Set_Appserver, is left alone.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }

        }
    }
}
