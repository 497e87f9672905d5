/*
 * Exposes a session-based WCF service to COM clients. Each public method forwards its arguments
 * over the channel in com, casting COM variants to object arrays, and turns WCF errors into
 * COMExceptions. Set_Appserver must run first because it builds the channel. ProgramLogin records
 * its input so that InicializaServer can rebuild the channel and replay the login. Some methods
 * call InicializaServer on a communication or timeout failure and then repeat the call once; the
 * others only report the failure, often with the fixed text in Message.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using KactusDiscovery;
using System.Timers;

namespace KNmTaberBD
{
    [Guid("E21E665E-D7F1-4436-9DFA-A09B7B2526FB"), ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmTaberBD.KNmTaber")]
    public class KNmTaber : IKNmTaber, IAppServer, IDisposable
    {
        /// <summary>
        /// WCF proxy for the remote service, used by every forwarding method. It is also cast to
        /// IClientChannel for Abort, Close and State. It stays null until Set_Appserver runs.
        /// </summary>
        ServiceReference.IKNmTaberWCF com;
        /// <summary>
        /// Fixed text that follows an exception's type name when a communication or timeout failure
        /// is reported without a retry; it asks the user to log in again after inactivity.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
                
        /// <summary>
        /// Last input passed to ProgramLogin, kept so that InicializaServer can replay the login on
        /// a new channel. It is set before the service call, so a failed attempt still replaces it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Outputs of the replayed login; g_Txterror becomes the COMException text when the replay
        /// returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Arguments of the last Set_Appserver call, reused by InicializaServer to build a
        /// replacement channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Rebuilds the channel from the stored arguments, then logs in again with the stored
        /// input. Callers run it inside a catch block and then repeat the failed call once on the
        /// new channel.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // If no login has run yet, g_data_in is null, so the login is sent with a null array
            // and the server's answer decides.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Only a result of 1 is treated as a failed replay. This exception escapes the
                // caller's catch block, so the retry never runs. A communication or timeout
                // failure inside ProgramLogin returns 0, so it does not throw here and the retry
                // goes ahead.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the arguments before building the channel so a later InicializaServer reuses
        /// them. Calling this again aborts the earlier channel before replacing com.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<ServiceReference.IKNmTaberWCF>(valueA, valueB).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose before any Set_Appserver call does nothing, because com is still null.
            if (com != null)
            {
                // A faulted WCF channel throws if closed, so it is aborted instead; any other
                // state gets a normal Close that ends the session.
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

        #endregion


        #region IAppServer Members

        /// <summary>
        /// Forwards an update delta. A communication or timeout failure rebuilds the channel and
        /// sends the same delta once more. The retry runs inside the catch block, so a second
        /// failure escapes as a raw WCF exception rather than a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a database null
                // instead of null.
                if (result == null) { return System.DBNull.Value; } else { return result; }
            }          
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // above that one. A server-side fault is reported with its message and never
                // triggers a reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch(CommunicationException cex)
            {

                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) { return System.DBNull.Value; } else { return result; }
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) { return System.DBNull.Value; } else { return result; }
            }
            catch (Exception ex)
            {
                // Any other error is reported as its type name joined directly to its message,
                // with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// Normalizes the COM inputs before the call so that the contract always receives a string
        /// command and an object array of parameters.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is System.DBNull)
            {
                Params = "";
            }
            
            object[] o;

            // For example, DBNull first becomes "" and is then wrapped as {""}; a boxed 5 becomes
            // {5}; null becomes {null}; an existing object array is passed through unchanged.
            if (Params is object[] && !(Params is System.DBNull))
            {
                o = (object[])Params;
            }
            else
            {
                o = new object[1];
                o[0] = Params;
            }
            
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                // After success the caller's Params always comes back as an empty string; the
                // array o, which the service receives by ref, is not copied back to it.
                Params = "";
                return result;
            }
            
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException ( ex.Message);

            }
            catch (CommunicationException cex)
            {
                // The retry reuses the same o, because a call that throws never assigns its ref
                // arguments.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// DBNull becomes a one-element array holding ""; anything else must already be an object
        /// array. The cast happens before the try, so any other type surfaces as
        /// InvalidCastException instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arreglo;
            if (Data is System.DBNull)
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }
            else
            {
                arreglo = (object[])Data;
            }
         
            try
            {
                return com.AS_DataRequest(ProviderName, arreglo);
            }            
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                // Only communication failures are retried here. A timeout is reported with its
                // type name and Message and is not retried.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arreglo);
                
            }
            catch (TimeoutException tex)
            {

                throw new System.Runtime.InteropServices.COMException ((tex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Takes no arguments and follows the AS_DataRequest pattern: one reconnect and retry after
        /// a communication failure, and none after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
                      
            try
            {               
                return com.AS_GetProviderNames();
            }         
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                                InicializaServer();
                return com.AS_GetProviderNames();
             
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName +  Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by ref, so on success the service's value replaces the caller's. A
        /// retry after reconnecting sends the caller's original value again, because the failed
        /// call never assigned it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException (ex.Message) ;

            }
            catch (CommunicationException cex)
            {
              InicializaServer();
              return com.AS_GetParams(ProviderName, ref OwnerData);
                
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed as is, with no DBNull handling. The retry rule is the same as in
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            
            try
            {
                
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication failure reports only its own message and a timeout
        /// reports the fixed Message, so a dropped session reaches the caller as a COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.Message);
               
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion 

        #region IKNmTaber Members

        /// <summary>
        /// Unlike the other members, a communication or timeout failure here returns 0 with the
        /// error text instead of throwing, and p_data_out becomes a boxed 0 rather than an array.
        /// InicializaServer relies on this because it treats only a result of 1 as a failure.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {            

            try
            {
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOut;
                int result = com.ProgramLogin(pDataIN, out pDataOut, out p_txtError); p_data_out = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // A non-array argument fails the cast above and lands here, reported with its
                // message only.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Maps DBNull input to {""} as AS_DataRequest does; any other input must be an object
        /// array. No failure here is retried: communication and timeout errors are both reported
        /// with Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            
            object[] arreglo;

            if (pDataIN is System.DBNull)
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }
            else
            {
                arreglo = (object[])pDataIN;
            }
                
            
            try
            {
                object[] pDataOut;
                int result = com.Generic(arreglo, out pDataOut); pDataOUT= pDataOut;
                return result;
            
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName +  Message );
               
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException ( tex.GetType().FullName  + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time without retrying. In this method and those after it,
        /// the error text puts two spaces between the type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " +  Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a program code to the service and returns nothing. Every failure becomes a
        /// COMException, and none triggers a reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName +"  " +  Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array pArrPrograma is reported as a COMException
        /// naming InvalidCastException. The array returned by the service is passed back through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] PArrProgramaConvertido = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(PArrProgramaConvertido, pStParams, pStTipUsua, pStCodUsua,out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName  +"  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName +"  " +  Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the input to an object array and returns the service's integer result unchanged;
        /// failures are not retried.
        /// </summary>
        public int GenerarRMT(object  pDataIN)        
        {      

            try
            {
                object[] pDataInConvertido = (object[])pDataIN;
                int result = com.GenerarRMT(pDataInConvertido);
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Has the same shape as GenerarRMT but returns no result. Failures are not retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataInConvertido = (object[])pDataIN;
                com.AsignaEmpresa(pDataInConvertido);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
     
        /// <summary>
        /// Like AS_ApplyUpdates, it reconnects and retries once after a communication or timeout
        /// failure. pStError is assigned by whichever service call completes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataInConvertido = (object[])pDataIN;
                object[] pDataOut;
                int result = com.EjecutarSQL(pDataInConvertido, out pDataOut, out pStError); pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {             
                InicializaServer();
                // The cast is repeated because the variable declared in the try block is out of
                // scope here. If the retried call fails, that exception escapes unwrapped.
                object[] pDataInConvertido = (object[])pDataIN;
                object[] pDataOut;
                int result = com.EjecutarSQL(pDataInConvertido, out pDataOut, out pStError); pDataOUT = pDataOut;
                return result;
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                object[] pDataInConvertido = (object[])pDataIN;
                object[] pDataOut;
                int result = com.EjecutarSQL(pDataInConvertido, out pDataOut, out pStError); pDataOUT = pDataOut;
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +ex.Message);
            }
        }
        #endregion
   
    }


}
