/*
 * Exposes a remote service to COM clients by forwarding each call over a session-bound WCF channel
 * held in one field. Set_Appserver must run first to build that channel. ProgramLogin records the
 * login input that later reconnects repeat. Each method reshapes COM arguments, mostly by casting
 * an object to object[] or turning DBNull into a one-element array holding an empty string, and
 * turns service and transport failures into COMException. After a lost connection, several methods
 * call InicializaServer, which rebuilds the channel and logs in again, and then retry once. Others
 * report the inactivity text, and ProgramLogin and Procesar return 0 with the error text.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;



namespace KNmBonifBD
{
    /// <summary>
    /// The fixed GUID is the identity that COM clients bind to. Changing it, or reordering the
    /// members below, changes the interface that registered early-bound clients see.
    /// </summary>
    [ComVisible(true)]
    [Guid("AFF57789-CA8C-48F1-995A-C7C5948021C0")]
    public interface IKNmBonif
    {
        /// <summary>
        /// Call this before any other member, since it creates the channel that all of them use.
        /// </summary>
        void  Set_Appserver(string host,string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDatain, out object pDataOut, out string pStError);
        int Progreso(object pDatain, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes the class's public members to COM as a dual interface, and the ProgId
    /// lets late-bound clients create the class by name. The AS_ methods of IAppServer forward to
    /// the service operations with the same names.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("6153C387-761C-4DD5-9067-30F447FF784A")]
    [ProgId("KNmBonifBD.KNmBonif")]
    public class KNmBonif : IKNmBonif, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Null until Set_Appserver runs. Each forwarding method uses it without a check, so a call
        /// made earlier fails with a NullReferenceException, which the final catch clause turns
        /// into a COMException.
        /// </summary>
        private ServiceReference.IBonusServiceWcf  com = null;
        
        //-----------------------------------------
        //Variables de Error y de reinicio
        //------------------------------------------
        private object g_data_in;
        /// <summary>
        /// g_data_in holds the last login input saved by ProgramLogin, and InicializaServer replays
        /// it. That replay writes its output and error text into these two fields, and the error
        /// text decides whether the reconnect failed.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver so that InicializaServer can rebuild the channel to the same
        /// endpoint.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended after the exception type name when a call times out or, in methods that do not
        /// reconnect, loses its connection. The Spanish text says the idle time was exceeded and
        /// asks the user to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Forwards an update delta and returns the service's result; ErrorCount and OwnerData come
        /// back from the service.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            try
            {
                Object o = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes as a Null variant
                // instead of an Empty one.
                if (o == null)
                    return System.DBNull.Value;
                return o;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so its clause must come
                // before the reconnect clause; otherwise a service-side error would trigger a
                // reconnect and a retry. Only the service's message is kept.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                
                  // One reconnect and one retry. An exception from the repeated call is not caught
                  // by the sibling clauses below, so it reaches the caller as thrown.
                  InicializaServer();
                  Object o = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                  if (o == null)
                      return System.DBNull.Value;
                  return o;
                
            }
            catch (TimeoutException ex)
            {
                
                  // A timeout gets the same single reconnect as a lost connection, but the call is
                  // not repeated: the update delta may have reached the service before timing out.
                  InicializaServer();
                  throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
                
            }
            catch (Exception ex)
            {
                // Any other failure keeps its type name in the text, written directly before the
                // message with no separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records. A null CommandText is sent as an empty string, and Params is turned
        /// into an object[] because the contract takes an array by reference.
        /// </summary>
        public Object AS_GetRecords(string ProviderName ,Int32 Count, out Int32 RecsOut, Int32 Options, 
			string CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull) 
            { 
                Params = ""; 
            }

            Object[] arreglo;

            // Trace: DBNull became "" above and becomes [""] here; a scalar such as 5 becomes [5];
            // an object[] passes through unchanged.
            if (Params is Object[]  && !(Params is System.DBNull))
                arreglo = (Object[])Params;
            else
            {
                arreglo = new Object[1];
                arreglo[0] = Params;
            }
            try
            {
                Object o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
               // The caller's Params is reset to an empty string after the call. The array the
               // service returns by reference stays in arreglo and is not handed back.
               Params = "";
                return o;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                
                  InicializaServer();
                  Object o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                  Params = "";
                  return o;
                
            }
            catch (TimeoutException)
            {
                
                  // Unlike AS_ApplyUpdates, a timeout here is followed by a reconnect and one
                  // repeat of the same request.
                  InicializaServer();
                  Object o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arreglo, ref OwnerData);
                  Params = "";
                  return o;
                
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException (ex.GetType().FullName + ex.Message);
            }

        }

        public Object AS_DataRequest(String ProviderName, Object Data)
        {

            Object[] arreglo;
            // Only DBNull is replaced, by [""]. Any other value is cast to object[], and because
            // this runs before the try, a non-array Data raises InvalidCastException directly
            // rather than a COMException.
            if (!(Data is System.DBNull))
                arreglo = (Object[])Data;
            else
            {
                arreglo = new Object[1];
                arreglo[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arreglo);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                
                    InicializaServer();
                    return com.AS_DataRequest(ProviderName, arreglo);
               
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported without reconnecting, so the next call still goes through
                // the same channel.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException (ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                // Returns whatever the service gives for the provider list, with the same single
                // reconnect and retry after a lost connection.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException (ex.Message );
            }
            catch (CommunicationException)
            {
                
                    InicializaServer();
                    return com.AS_GetProviderNames();
                
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }   
        }

        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                // OwnerData goes to the service and comes back by reference.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                               InicializaServer();
                                return com.AS_GetParams(ProviderName, ref OwnerData);
              
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
            
        }

        public Object AS_RowRequest(string ProviderName, Object Row,  Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                
                    InicializaServer();
                            return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
               
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public void AS_Execute(string ProviderName,string CommandText,ref Object Params, ref Object OwnerData)
        {
            try
            {
                // Unlike the other AS_ methods, a lost connection here is not retried; it is
                // raised with the transport's own message and no type name.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                
                                 throw new System.Runtime.InteropServices.COMException(ex.Message);
              
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //-------------------------------------------------------
        //metodo que permiten inicializar variables y el server
        //-------------------------------------------------------
        private void InicializaServer()
        {
            // The channel is rebuilt from the host and port saved by the last Set_Appserver call,
            // so Set_Appserver and ProgramLogin must both have been called once before any
            // reconnect; otherwise the stored values are null.
            Set_Appserver(g_host, g_port);
            // A result of 1 from the login, or an error text (ProgramLogin returns 0 with the
            // exception text when it cannot reach the service), is raised as failure with that
            // text; otherwise the caller retries its call.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || !String.IsNullOrEmpty(g_Txterror))
                 throw new System.Runtime.InteropServices.COMException(g_Txterror);

            
        }

        /// <summary>
        /// The host and port are stored for reconnects and a new channel replaces any previous one,
        /// which is aborted.
        /// </summary>
        public void Set_Appserver(string host,string port  )
        {
            g_host = host;
            g_port = port;
            // Abort, unlike Close, does not throw on a faulted channel and ends the old session at
            // once.
            if (com != null)
                ((IClientChannel)com).Abort();

           com =  new ServiceWrapper<KNmBonifBD.ServiceReference.IBonusServiceWcf>(host,port).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


         


         /// <summary>
         /// Logs in with the caller's array and returns the service's result code. The input is
         /// saved before the cast and the call, so it is kept even when the login then fails, and
         /// InicializaServer replays it.
         /// </summary>
         public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
         {
             try
             {
                 g_data_in = p_data_in;
                 // p_data_in must be an object[]. Any other value fails this cast and is raised as
                 // a COMException carrying only the cast message.
                 Object[] arreglo = (Object[])p_data_in;
                 Object[] resp;

                 Int32 t = com.ProgramLogin(arreglo, out resp, out p_txtError);
                 p_data_out = resp;


                 return t;
             }
             catch (System.ServiceModel.FaultException ex)
             {
                 throw new System.Runtime.InteropServices.COMException(ex.Message);
             }
             catch (System.TimeoutException  ex)
             {
                 // A timeout or lost connection is reported as a 0 result with the exception text
                 // instead of an exception, and p_data_out holds the boxed integer 0, not an
                 // array. InicializaServer relies on that text being non-empty to detect failure.
                 p_data_out = 0;
                 p_txtError = ex.Message;
                 return 0;
             }
             catch (System.ServiceModel.CommunicationException ex)
             {
                 p_data_out = 0;
                 p_txtError = ex.Message;
                 return 0;
             }
             catch (Exception ex)
             {
                 throw new System.Runtime.InteropServices.COMException(ex.Message);
             } 

         }

        public Int32 Generic(Object pDataIN, out Object pDataOUT) 
        {
            
            Object [] arreglo;
            // DBNull input is sent as [""]. Anything else must be an object[], and this cast sits
            // before the try, so a failure here is not turned into a COMException.
            if (pDataIN is System.DBNull)
            {
                arreglo = new Object[1];
                arreglo[0] = "";
            }
            else
                arreglo = (Object[]) pDataIN;
          
            try 
            {
                Object [] respu ;
                Int32 t = com.Generic(arreglo, out respu);
                pDataOUT = respu;
                return t;
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                 // Neither a lost connection nor a timeout leads to a reconnect here; both produce
                 // the type name followed by the inactivity text.
                 throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

    

        public DateTime BuscarFechaServidor()  
        {
            
            try 
            {
                return com.BuscarFechaServidor();
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
		        throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect on any failure. From here on, the messages put two spaces between
                // the type name and the text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

        public void ActualizarSalidas(string pStCodProg)  
        {
         
            try 
            {
                // Forwards the program code and returns nothing; failures follow the same mapping
                // as BuscarFechaServidor.
                com.ActualizarSalidas(pStCodProg);
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
		        throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

        public void BuscarPathProgramaArreglo(object  pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) 
        {
		
            try 
            {
                // The cast is inside the try, so a non-array pArrPrograma comes back as a
                // COMException naming InvalidCastException.
                Object[] arreglo = (Object[])pArrPrograma;
                Object[] respu ;
                com.BuscarPathProgramaArreglo(arreglo,pStParams,pStTipUsua,pStCodUsua,out respu);
                pDataOUT = respu;
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
		        throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

         public Int32 GenerarRMT(object pDataIN) 
        {
    
            try 
            {
                Object[] arreglo = (Object[])pDataIN;
                // Returns the service's integer result for the array input, with no reconnect on
                // failure.
                return com.GenerarRMT(arreglo);
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
		        throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

        public void AsignaEmpresa(object pDataIN)  
        {
		
            try 
            {
                Object[] arreglo = (Object[])pDataIN;
                com.AsignaEmpresa(arreglo);
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
		        throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

        public Int32 EjecutarSQL(object  pDataIN, out object  pDataOUT, out string   pStError) 
        {
            Object[] arreglo;
            Object[] respuesta;
            try 
            {
                arreglo = (Object[])pDataIN;
                // Sends the request array and returns the service's code, along with its output
                // array and error text.
                Int32 t = com.EjecutarSQL(arreglo,out respuesta, out pStError);
                pDataOUT = respuesta;
                return t;
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
		        throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                
                    InicializaServer();
                    // arreglo was assigned inside the try, so C# does not treat it as definitely
                    // assigned in this clause, and it is cast again before the retry.
                    arreglo = (Object[])pDataIN;
                    
                    Int32 t = com.EjecutarSQL(arreglo, out respuesta, out pStError);
                    pDataOUT = respuesta;
                    return t;
                  
            }
            catch (TimeoutException ex)
            {
                
                    // Reconnected but not repeated: the statement may have run before timing out.
                    InicializaServer();
                    throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
                
            }
            catch (Exception ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		
       }

        public Int32 Procesar(object  pDatain,  out object pDataOut, out string pStError) 
        {
		
            try 
            {
                Object[] arreglo = (Object[])pDatain;
                Object[] respuesta;
                Int32 t = com.Procesar(arreglo,out respuesta,out pStError);
                pDataOut = respuesta;
                return t;
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
		        throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                 // As in ProgramLogin, a transport failure comes back as a 0 result with a boxed 0
                 // as output. A 0 alone does not tell a service answer from a failure; in the
                 // failure case pStError holds the exception text.
                 pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                 pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

        public Int32 Progreso(object  pDatain, out object pDataOut, out string pStError) 
        {
          
            try 
            {
                Object[] arreglo = (Object[])pDatain;
                Object[] respuesta;
                Int32 t = com.Progreso(arreglo,out respuesta,out pStError);
                pDataOut = respuesta;
                return t;
            } 
            catch (System.ServiceModel.FaultException ex) 
            {
		        throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                 // Both a lost connection and a timeout reconnect and repeat the call once. The
                 // array is cast again because locals declared in the try are out of scope in a
                 // catch clause.
                 InicializaServer();
                 Object[] arreglo = (Object[])pDatain;
                Object[] respuesta;
                Int32 t = com.Progreso(arreglo, out respuesta, out pStError);
                pDataOut = respuesta;
                return t;
                
            }
            catch (TimeoutException)
            {
                
                    InicializaServer();
                    Object[] arreglo = (Object[])pDatain;
                    Object[] respuesta;
                    Int32 t = com.Progreso(arreglo, out respuesta, out pStError);
                    pDataOut = respuesta;
                    return t;
                
            }
            catch (Exception ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
		}

         public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // Any other state gets an orderly Close.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else ((IClientChannel)com).Close();


                
            }
              
        }



    }
}
