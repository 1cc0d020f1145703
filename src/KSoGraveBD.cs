/*
 * Exposes a COM-registered object that forwards each call to a sessionful WCF channel and turns
 * every failure into a COMException carrying a text message. Set_Appserver must run first: it
 * stores host and port and builds the channel that all other calls go through. ProgramLogin
 * records its input in g_data_in so that InicializaServer can rebuild the channel and replay the
 * login. On a CommunicationException, AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL do that rebuild and retry the
 * call once; the other methods just report the error.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KSoGraveBD.ServiceReference;

namespace KSoGraveBD
{
	/// <summary>
	/// The fixed Guid and ProgId are the identity COM clients register against. AutoDual generates
	/// a class interface from the public members, so adding or reordering public members changes
	/// its layout for early-bound callers.
	/// </summary>
	[Guid("EB67DA2A-3BCD-4084-8799-81D6A2A41F60")]
	[ProgId("KSoGraveBD.KSoGrave")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class KSoGrave : IDisposable, Midas.IAppServer, IKSoGrave
	{
		#region Properties

		/// <summary>
		/// This is the live channel that every method calls through. It stays null until
		/// Set_Appserver runs, and any call made before then fails inside the try and reaches the
		/// caller as a COMException.
		/// </summary>
		private IKSoGraveWCF com;
		/// <summary>
		/// Holds the last login input passed to ProgramLogin. InicializaServer replays it to open a
		/// fresh server session after a reconnect.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// Receives the output of the replayed login. The reconnect path never reads it back.
		/// </summary>
		private object g_data_out;
		/// <summary>
		/// Receives the error text of the replayed login; InicializaServer uses it as the
		/// COMException message when that login returns 1.
		/// </summary>
		private string g_Txterror;
		private string g_host;
		private string g_port;
		/// <summary>
		/// Appended to the exception type name when a timeout, and in some methods a communication
		/// error, is reported. The caller sees the type name followed by this inactivity notice.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		#endregion

		#region Constructor

		/// <summary>
		/// No channel is created here, so the object cannot be used until Set_Appserver is called.
		/// </summary>
		public KSoGrave()
		{
		}

		#endregion

		#region Challenger3.Interface.IKSoGrave

		/// <summary>
		/// Recreates the channel from the stored host and port, then logs in again with the stored
		/// input, because the service contract requires a session. Only a return value of 1 is
		/// treated as failure. ProgramLogin turns a communication error or timeout into a return of
		/// 0, so those do not throw here.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_host, g_port);
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
			{
				throw new System.Runtime.InteropServices.COMException(g_Txterror);
			}
		}
		/// <summary>
		/// Keeps the host name (valueA) and TCP port (valueB) so a reconnect can rebuild the channel.
		/// Each call creates a new channel and aborts the previous one, which may be dead after a
		/// timeout.
		/// </summary>
		public void Set_Appserver(string valueA, string valueB)
		{
			// Host and port are stored before the wrapper is built, so they are kept even if
			// building the wrapper throws.
			g_host = valueA;
			g_port = valueB;
			var wrapper = new ServiceWrapper<IKSoGraveWCF>(valueA, valueB);
			// On the first call there is no earlier channel to abort.
			if (com != null)
			{
				((IClientChannel)com).Abort();
			}
			com = wrapper.Channel;
		}
		/// <summary>
		/// FaultException derives from CommunicationException, so its catch must stay first;
		/// otherwise server faults would trigger a reconnect instead of being reported.
		/// TimeoutException is not a CommunicationException and gets its own branch.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{
				// The retry call in the CommunicationException branch runs outside the try, so a
				// second failure reaches the caller as the raw WCF exception rather than a
				// COMException.
				var obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result is returned as DBNull.Value, which COM marshals as a null variant
				// rather than an empty one.
				return obj == null ? DBNull.Value : obj;
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				var obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				return obj == null ? DBNull.Value : obj;
			}
			catch (TimeoutException exception)
			{
				// The server may have applied the delta before its reply was lost, so it is not sent
				// again.
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
			}
		}
		/// <summary>
		/// Unlike AS_ApplyUpdates and EjecutarSQL, this method also reconnects and retries once on
		/// a timeout.
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			if (CommandText == null)
			{
				CommandText = "";
			}
			// Because DBNull is replaced by "" here, the DBNull test below is always true. For
			// example, Params = DBNull becomes objParams = {""}, Params = 5 becomes {5}, and an
			// object[] is passed through unchanged.
			if (Params is System.DBNull)
			{
				Params = "";
			}
			object[] objParams;
			if (!(Params is System.DBNull) && Params is object[])
			{
				objParams = (object[])Params;
			}
			else
			{
				objParams = new object[1] { Params };
			}
			try
			{
				var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
				// Whatever the service writes back into objParams is discarded; the caller's
				// Params always comes back as "".
				Params = "";
				return obj;
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
				Params = "";
				return obj;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
				Params = "";
				return obj;
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
			}
		}
		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] objData;
			// Any value other than DBNull must already be an object[]. The cast runs before the
			// try, so a wrong type reaches the caller as an InvalidCastException rather than a
			// COMException.
			if (!(Data is System.DBNull))
			{
				objData = (object[])Data;
			}
			else
			{
				objData = new object[1] { "" };
			}
			try
			{
				return com.AS_DataRequest(ProviderName, objData);
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, objData);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
			}
		}
		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
			}
		}
		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
			}
		}
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
			}
		}
		/// <summary>
		/// Unlike the other AS_ methods, this one does not reconnect on a CommunicationException
		/// and reports it as a COMException with the exception's own message.
		/// </summary>
		public void AS_Execute(System.String ProviderName, System.String CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
			}
		}
		/// <summary>
		/// Works together with InicializaServer to rebuild the server session after a reconnect.
		/// </summary>
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// The input is kept before the call, so it is stored even when the login fails. A
				// later reconnect replays the most recent attempt.
				g_data_in = p_data_in;
				object[] Params;
				// A non-array p_data_in throws InvalidCastException here, which the last catch
				// converts into a COMException.
				int intRet = com.ProgramLogin((object[])p_data_in, out Params, out p_txtError);
				p_data_out = Params;
				return intRet;
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
				// Connection problems are reported through the out values instead of an exception.
				// The return value is 0 and p_data_out is the boxed integer 0, not an array.
				p_data_out = 0;
				p_txtError = exception.Message;
				return 0;
			}
			catch (TimeoutException exception)
			{
				p_data_out = 0;
				p_txtError = exception.Message;
				return 0;
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
		}
		/// <summary>
		/// Communication errors are not retried here and are reported with the inactivity notice.
		/// </summary>
		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] objData;
			// A DBNull input is sent as the one-element array {""}; any other value must be an
			// object[].
			if (pDataIN is System.DBNull)
			{
				objData = new object[1] { "" };
			}
			else
			{
				objData = (object[])pDataIN;
			}
			try
			{
				// objData supplies the input and then receives the output. This is safe because
				// the input reference is read before the call replaces it.
				int intRet = com.Generic(objData, out objData);
				pDataOUT = objData;
				return intRet;
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
			}
		}
		public DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
				// These utility methods put two spaces between the exception type name and the
				// message, whereas the AS_ methods put none.
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
			}
		}
		public void ActualizarSalidas(String pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
			}
		}
		public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
		{
			try
			{
				object[] objData;
				// Here the cast happens inside the try, so a non-array pArrPrograma is reported as
				// a COMException. The same holds for GenerarRMT, AsignaEmpresa and EjecutarSQL.
				com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out objData);
				pDataOUT = objData;
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
			}
		}
		public int GenerarRMT(object pDataIN)
		{
			try
			{
				return com.GenerarRMT((object[])pDataIN);
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
			}
		}
		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				com.AsignaEmpresa((object[])pDataIN);
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
			}
		}
		/// <summary>
		/// Retries once after a reconnect on a CommunicationException but never after a timeout.
		/// The retry re-casts pDataIN and overwrites both out values.
		/// </summary>
		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] objDataOut;
				int intRet = com.EjecutarSQL((object[])pDataIN, out objDataOut, out pStError);
				pDataOUT = objDataOut;
				return intRet;
			}
			catch (FaultException exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				object[] objDataOut;
				// This second call runs outside the try, so a failure here propagates unwrapped.
				int intRet = com.EjecutarSQL((object[])pDataIN, out objDataOut, out pStError);
				pDataOUT = objDataOut;
				return intRet;
			}
			catch (TimeoutException exception)
			{
				// The server may have run the statement before its reply was lost, so it is not sent
				// again.
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
			}
			catch (Exception exception)
			{
				throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
			}
		}

		#endregion

		#region IDisposable

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// A faulted channel must be aborted because Close on a faulted WCF channel throws; a
		/// healthy channel is closed so the server session ends cleanly.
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

		#endregion
	}

	/// <summary>
	/// This COM interface declares the login and utility operations of KSoGrave; the AS_ provider
	/// calls are not declared here.
	/// </summary>
	[Guid("8BFA4156-E945-4DAB-A6AB-A294E93B79DD")]
	[ComVisible(true)]
	public interface IKSoGrave
	{
		#region Challenger3.Interface.IKSoGrave

		/// <summary>
		/// Must be called before any other member, because it creates the channel they use.
		/// </summary>
		void Set_Appserver(string valueA, string valueB);

		// pDataIN[0] = p_ksoprog_codigo: Código del programa que se desea loguear
		// pDataIN[1] = p_ksousua_codigo: Código del usuario que se desea loguear
		// pDataIN[2] = p_ksoempr_codigo: Código de la empresa que se desea entrar
		// pDataIN[3] = p_ksousua_digitoo: Password del usuario
		// pDataOUT[0] = p_data_out: Retorna Arreglo(ó sea Parametros) con la siguiente información:
		// pDataOUT[0][0]  := Path del programa (.DLL) Del Programa()
		// pDataOUT[0][1]  := Tipo del Usuario: Interno(ó sea A), Externo
		// pDataOUT[0][2]  := Jerarquia del Usuario: ADMIN, ó sea G, Usuario Normal  ó sea P
		// pDataOUT[0][3]  := Nombre Completo del Usuario
		// pDataOUT[0][4]  := Dias de Nuevo Ingreso
		// pDataOUT[0][5]  := Dias vencidos pues de los 90 dias obligado a cambiar el password he logueado
		// pDataOUT[0][6]  := Logs, si el usuario esta logueado a mas de una maquina contiene un 1 si no contiene 0
		// pDataOUT[0][7]  := Descripcion  empresa usuario
		// pDataOUT[0][8]  := Codigo empresa
		// pDataOUT[0][9]  := Nombre del programa
		// pDataOUT[0][10] := Password del usuario
		// pDataOUT[0][11] := Nombre del Usuario No importa si es externo
		// pDataOUT[0][12] := Codigo del Usuario No importa si es externo
		// pDataOUT[0][13] := LLaves de los programas a los cuales tiene acceso el Usuario
		// pDataOUT[0][14] := Descripcion de los programas a los cuales tiene acceso el Usuario
		// pDataOUT[0][15] := Path Relativo del Programa (.DLL) Del Programa()
		// pDataOUT[0][16] := Motor de migracion
		// pDataOUT[0][17] := Nombre del Esquema
		// pDataOUT[0][18] := Tipo del Programa = 0 Local ,= 1 es de Cliente Liviano ó sea Thin
		// pDataOUT[0][19] := Posicion del Programa en el explorador
		// pDataOUT[0][20] := The Pre Cargue de Mallas
		// pDataOUT[0][21] := IP address The Pre Cargue de Mallas
		// pDataOUT[0][22] := Sw Pre Cargar Mallas(este Se asigna en Administrador de Sistemas Kactus)

		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		/// <summary>
		/// The input and output arrays are passed through untouched apart from the DBNull
		/// substitution in KSoGrave.Generic.
		/// </summary>
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(String pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		/// <summary>
		/// Returns the service's code unchanged; the error text arrives in pStError rather than as
		/// an exception.
		/// </summary>
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

		#endregion
	}
}
