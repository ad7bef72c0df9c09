/*
 * Exposes a COM object that forwards each call over a sessioned WCF channel and reports service
 * faults, communication errors and timeouts as COMExceptions a COM client can catch. Set_Appserver
 * builds the channel and has to run before any other call, and ProgramLogin then logs the session
 * in. Both keep their inputs in fields, so InicializaServer can later rebuild the channel and
 * replay the login. After a communication error, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest reconnect and resend once, AS_ApplyUpdates
 * and EjecutarSQL reconnect and then report the error, and the other methods do not reconnect.
 * Dispose closes or aborts whichever channel is current.
 */
using System;
using KNmPreemBD.ServiceReference;
using System.Runtime.InteropServices;


namespace KNmPreemBD
{
    /// <summary>
    /// AutoDual exposes every public method of the class through a dual class interface, including
    /// the AS_ members of Midas.IAppServer that IKNmPreem does not declare. Late-bound clients
    /// reach all of them through the ProgId.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("ACA25208-7BFC-474B-8722-B21AA5EFC8ED")]
    [ProgId("KNmPreemBD.KNmPreem")]
    public class KNmPreem : IKNmPreem, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text put after the exception type name in the COMException raised for
        /// communication errors and timeouts, so the caller sees the type name and this text
        /// instead of the underlying exception message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The current service channel. It is null until Set_Appserver runs, replaced on every
        /// Set_Appserver call, and closed or aborted by Dispose. Each forwarding call goes through
        /// it inside a try, so a call made before Set_Appserver ends in the general catch as a
        /// NullReferenceException wrapped in a COMException.
        /// </summary>
        IKNmPreemWCF com;

        #region INICIAR DATOS
        /// <summary>
        /// Takes no arguments, as COM activation by ProgId requires, and leaves the channel unset;
        /// Set_Appserver must be called next.
        /// </summary>
        public KNmPreem()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver arguments, then replays the last
        /// ProgramLogin input so the new session is logged in again. Set_Appserver and ProgramLogin
        /// must both have run first. A result of 1 from the login, or a login that could not reach
        /// the server, is raised as a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the current channel, which may be faulted, before building the
            // new one, and stores the same values again.
            Set_Appserver(g_valueA, g_valueB);
            // A communication error or timeout in ProgramLogin returns 0 too, but with p_data_out
            // set to 0 instead of the server's array.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // Thrown from inside a caller's catch block, this replaces the exception the
                // caller was handling, so the COM client sees the login error text instead of the
                // original failure.
                throw (new System.Runtime.InteropServices.COMException(g_Txterror));
            }
        }
        #endregion

        public void Set_Appserver(string valueA, string valueB)
        {
            // Kept so InicializaServer can rebuild the same channel later; the values are handed
            // to the wrapper unchanged and not checked here.
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel, if any, is aborted so that its connection is released.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)(com)).Abort();
            }
            // A new wrapper and channel are made on each call. Only the wrapper's Channel is kept;
            // the wrapper object itself is dropped.
            KactusDiscovery.ServiceWrapper<IKNmPreemWCF> wrapper = new KactusDiscovery.ServiceWrapper<IKNmPreemWCF>(valueA, valueB);
            com = wrapper.Channel;
        }

        #region ERROR DE SINCRONIZACION DE CANAL DE COMUNICACION
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion

        #region DISPOSE
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel cannot be closed gracefully and Close would throw on it, so it
                // is only aborted.
                if (((System.ServiceModel.IClientChannel)(com)).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)(com)).Abort();
                }
                else
                {
                    // Close ends the session gracefully, letting pending work finish before the
                    // channel is released.
                    try
                    {
                        ((System.ServiceModel.ICommunicationObject)(com)).Close();
                    }
                    catch (System.ServiceModel.CommunicationException)
                    {
                        // A dropped session can leave the channel open but not closable.
                        ((System.ServiceModel.IClientChannel)(com)).Abort();
                    }
                }
            }
        }
        #endregion

        #region AS
        /// <summary>
        /// After a communication error or timeout the channel is rebuilt and the login replayed, but
        /// the delta is not sent again, since the server may already have applied it: the failure
        /// is reported as a COMException, as AS_Execute reports it.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ldata;
            try
            {
                // The delta is sent once. ErrorCount and OwnerData come back from the service only
                // on success, since every failure path throws.
                ldata = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ldata == null)
                {
                    // A null result is turned into DBNull.Value, so the COM caller receives a null
                    // variant instead of an empty one.
                    return DBNull.Value;
                }
                else
                {
                    return ldata;
                }
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the CommunicationException one. A fault raised by the server is
                // reported with its own message and triggers no reconnect.
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException InactivoExcepcion)
            {
                // Reconnecting before the report leaves a live, logged-in channel for the next
                // call. If the replayed login fails, its COMException is thrown instead of this
                // one.
                InicializaServer();
                throw (new System.Runtime.InteropServices.COMException(InactivoExcepcion.Message));
            }
            catch (System.TimeoutException TimeExcepcion)
            {
                InicializaServer();
                // The timeout report carries the exception type name followed by Message, not the
                // timeout's own message.
                throw (new System.Runtime.InteropServices.COMException(TimeExcepcion.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                // Any other exception, such as an InvalidCastException, is reported as its full
                // type name directly followed by its message.
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] p = null;
            if (CommandText == null)
            {
                // A null CommandText is sent as an empty string.
                CommandText = "";
            }
            if (Params is DBNull)
            {
                // A DBNull Params becomes an empty string, which the next step wraps, so the
                // service receives a one-element array holding an empty string.
                Params = "";
            }

            // The contract takes object[]: an array is passed as it is, and any other single
            // value, null included, is wrapped in a one-element array. Example: Params = 5 is sent
            // as {5}.
            if (Params is object[])
            {
                p = (object[])Params;
            }
            else
            {
                p = new object[1];
                p[0] = Params;
            }

            Object objmes;

            try
            {
                objmes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // Although p is passed by ref, the caller's Params is set to an empty string
                // afterwards, so anything the service writes back into p does not reach the COM
                // caller.
                Params = "";
                return objmes;
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // After reconnecting and logging in again, the request is sent once more with the
                // same p and OwnerData. An exception from this retry is not caught by the clauses
                // below and reaches the caller unwrapped.
                objmes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return objmes;
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same single reconnect and retry as a communication error,
                // unlike in the other AS_ read methods.
                InicializaServer();
                objmes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return objmes;
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p = null;


            if (!(Data is DBNull))
            {
                // This cast runs before the try, so a Data that is neither DBNull nor an object[]
                // raises InvalidCastException directly instead of a COMException. A null Data
                // passes as a null array.
                p = (object[])Data;
            }
            else
            {
                // DBNull becomes a one-element array holding an empty string, as in AS_GetRecords.
                p = new object[1];
                p[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Resent once after reconnecting. A timeout, unlike in AS_GetRecords, is reported
                // without reconnect or retry.
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (System.TimeoutException TimeExcepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(TimeExcepcion.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Same pattern as AS_DataRequest: a communication error gets one reconnect and
                // retry, and a timeout only a COMException.
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException TimeExcepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(TimeExcepcion.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by ref again on the retry, carrying whatever value it had
                // when the first call failed.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException TimeExcepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(TimeExcepcion.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The same Row and RequestType are resent once after reconnecting; a failure of
                // this retry escapes unwrapped.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException TimeExcepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(TimeExcepcion.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No failure here triggers InicializaServer, so after a communication error or
                // timeout the channel stays as it is until a method that reconnects runs. Params
                // and OwnerData reach the service without DBNull handling.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException InactivoExcepcion)
            {
                // A communication error keeps its own message here, while a timeout gets the fixed
                // Message.
                throw (new System.Runtime.InteropServices.COMException(InactivoExcepcion.Message));
            }
            catch (System.TimeoutException TimeExcepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(TimeExcepcion.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message));
            }
        }
        #endregion

        #region VARIABLES DEL WCF
        /// <summary>
        /// g_data_in is the last ProgramLogin input, which InicializaServer replays; g_data_out and
        /// g_Txterror receive the outputs of that replay.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// The last Set_Appserver arguments, reused by InicializaServer to rebuild the channel.
        /// </summary>
        string g_valueA;
        string g_valueB;
        #endregion

        #region METODOS AS
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so the input is kept even when this login fails, and any
                // later reconnect replays it.
                g_data_in = p_data_in;
                object[] data_out;
                // The cast sits inside the try, so an input that is not an object[] ends in the
                // general catch as a COMException.
                int err = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return err;
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                // Faults raised by the server still throw; only communication errors and timeouts
                // come back as return values.
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException InactivoExcepcion)
            {
                // A communication error or timeout is reported as return value 0, p_data_out set
                // to 0 and the exception text. It does not throw: InicializaServer tells it from a
                // login by p_data_out.
                p_data_out = 0;
                p_txtError = InactivoExcepcion.Message;
                return 0;
            }
            catch (System.TimeoutException TimeExcepcion)
            {
                p_data_out = 0;
                p_txtError = TimeExcepcion.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Unlike the other methods, only the message is kept here, without the type name.
                throw (new System.Runtime.InteropServices.COMException(e.Message));
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p;            
            // DBNull is sent as a one-element array holding an empty string. Anything else is cast
            // before the try, so a non-array raises InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                p = new object[1];
                p[0] = "";
            }
            else
            {
                p = (object[])pDataIN;
            }
            try
            {
                object[] data_out;
                // Nothing here reconnects. A communication error or timeout only produces a
                // COMException and leaves the channel as it is.
                int res = com.Generic(p, out data_out);
                pDataOUT = data_out;
                return res;
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException EC)
            {
                // Type name and Message are joined with no separator; the methods below put two
                // spaces between them.
                throw (new System.Runtime.InteropServices.COMException(EC.GetType().FullName + Message));
            }
            catch (System.TimeoutException TE)
            {
                throw (new System.Runtime.InteropServices.COMException(TE.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message));
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // On every failure a COMException is thrown, so a caller never receives a default
                // DateTime in place of the server's value.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException EC)
            {
                throw (new System.Runtime.InteropServices.COMException(EC.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException TE)
            {
                // Example: a timeout yields the text System.TimeoutException, then two spaces,
                // then Message.
                throw (new System.Runtime.InteropServices.COMException(TE.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The code is passed through without a null or empty check.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException EC)
            {
                throw (new System.Runtime.InteropServices.COMException(EC.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException TE)
            {
                throw (new System.Runtime.InteropServices.COMException(TE.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] p;
                // The program array is cast inside the try. The service's object[] result is
                // handed back as object, and on failure pDataOUT is left unset because every catch
                // throws.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out p);
                pDataOUT = p;
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException EC)
            {
                throw (new System.Runtime.InteropServices.COMException(EC.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException TE)
            {
                throw (new System.Runtime.InteropServices.COMException(TE.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's int result is returned unchanged; a failure never returns a value.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException EC)
            {
                throw (new System.Runtime.InteropServices.COMException(EC.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException TE)
            {
                throw (new System.Runtime.InteropServices.COMException(TE.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, no reconnect follows a communication error or timeout.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException EC)
            {
                throw (new System.Runtime.InteropServices.COMException(EC.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException TE)
            {
                throw (new System.Runtime.InteropServices.COMException(TE.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// Not sent again after a communication error or timeout, since the server may already have
        /// run the statement: the channel is rebuilt and the login replayed for the next call, and
        /// the failure is reported as a COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] p;
            int res;
            try
            {                
                // Cast inside the try, so a non-array input ends in the general catch.
                p = (object[])pDataIN;
                // p is reused: it carries the input array in and, once the call returns, holds the
                // service's output array, which pDataOUT receives.
                res = com.EjecutarSQL(p, out p, out pStError);
                pDataOUT = p;
                return res;
            }
            catch (System.ServiceModel.FaultException Excepcion)
            {
                throw (new System.Runtime.InteropServices.COMException(Excepcion.Message));
            }
            catch (System.ServiceModel.CommunicationException InactivoExcepcion)
            {
                // The error text reports the type name and Message, not the exception's own text,
                // and any login error from the reconnect takes its place.
                InicializaServer();
                throw (new System.Runtime.InteropServices.COMException(InactivoExcepcion.GetType().FullName + "  " + Message));
            }
            catch (System.TimeoutException TimeExcepcion)
            {
                InicializaServer();
                throw (new System.Runtime.InteropServices.COMException(TimeExcepcion.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message));
            }
        }
        #endregion
    }
}
