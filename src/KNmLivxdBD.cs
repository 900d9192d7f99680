using System;
using KNmLivxdBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmLivxdBD
{
    /// <SUMMARY>
    /// This class implements the needed methods for the proper automation of DataSnap servers, most of these methods
    /// are not supposed to be passed to any Delphi client because AppServer functionality is needed internally only.
    /// </SUMMARY>

    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual),
    Guid("EC5B850D-09CC-44C2-B210-1A2C999F750D"), ProgId("KNmLivxdBD.KNmLivxd")]
    public class AppServerFacade : IAppServerFacade, Midas.IAppServer, IDisposable
    {

        private string Message = "Ha ocurrido una falla de conectividad de Internet/Red, por favor cierre esta aplicación e intente nuevamente.";
        private KNmLivxdBD.ServiceReference.IAppServerFacadeWCF com;
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;

        public AppServerFacade()
        {
        }

        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Implemented to Initialize the Appserver. Not supposed to be passed to any Delphi client.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IAppServerFacadeWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Implemented to to pass the Delphi Client dispatched Delta Packet to DataSnap for Update processing
        /// </summary>
        public object AS_ApplyUpdates(
            string ProviderName,
            object Delta,
            int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Implemented to pass records back to the Client
        /// </summary>
        public object AS_GetRecords(
            string ProviderName,
            int Count, out int RecsOut,
            int Options,
            string CommandText,
            ref object Params,
            ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] arrparams;
            if (Params is object[])
            {
                arrparams = (object[])Params;
            }
            else
            {
                arrparams = new object[1];
                arrparams[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrparams, ref OwnerData);
                Params = "";

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(this.Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Implemented to Make possible for defining custom Appserver method calls from the Delphi client
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrparams;
            if (!(Data is System.DBNull))
            {
                arrparams = Data as object[] ?? new object[1] { Data };
            }
            else
            {
                arrparams = new object[1] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrparams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(this.Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Implemented to Retrieve DatasetProvider Component names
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
                throw new COMException(this.Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retrieve the Parameters of a given Dataset in order to setup the Parameters collection of the ClientDataset component.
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
                throw new COMException(this.Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// SuperSet of methods providing a way of retrieving extra details about a dataitem such as computed columns.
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
                throw new COMException(this.Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AppServer Extension to execute SQLQueries from the Client
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            if (Params is System.DBNull)
                Params = "";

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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Verificación de usuario Login
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                object[] dataIn = (object[])p_data_in;
                object[] dataOut;
                int result = com.ProgramLogin(dataIn, out dataOut, out p_txtError);
                p_data_out = dataOut;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Función Generica de Negocios
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            if (pDataIN is System.DBNull)
            {
                dataIn = new object[1] { "" };
            }
            else
            {
                dataIn = pDataIN as object[] ?? new object[1] { pDataIN };
            }

            try
            {
                object[] dataOut;
                int result = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retornar fecha del Servidor
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Actualizar los diccionarios del aplicativo y salidas de programas
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(this.Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retornar Ubicacion Programa a ejecutar BD Inventario
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataIn = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(dataIn, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(this.Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// GENERA EL RMT
        /// </summary>
        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                return com.GenerarRMT(dataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// ASIGNA TODOS LOS DATOS DE EMPRESA EN EL APPSERVER
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                com.AsignaEmpresa(dataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(this.Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// EJECUTAR SQL WEB
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                object[] dataOut;
                int result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object[] dataIn = (object[])pDataIN;
                object[] dataOut;
                int result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object[] dataIn = (object[])pDataIN;
                object[] dataOut;
                int result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIn;
                object[] dataOut;
                int result = com.Procesar(dataIn, out dataOut, out pStError);
                pDataOut = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return -1;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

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

    /// <SUMMARY>
    /// Declaración de la interfaz y métodos para la conexión con el AppServer
    /// </SUMMARY>

    [ComVisible(true), Guid("4A40E7FC-E346-434F-80B2-13C74BEB93E3")]
    public interface IAppServerFacade
    {
        /// <summary>
        /// Para conexiones remotas
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Verificación de usuario Login
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Función Generica de Negocios
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Retornar fecha del Servidor
        /// </summary>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualizar los diccionarios del aplicativo y salidas de programas
        /// </summary>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Retornar Ubicacion Programa a ejecutar
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// GENERA EL RMT
        /// </summary>
        Int32 GenerarRMT(object pDataIN);

        /// <summary>
        /// ASIGNA TODOS LOS DATOS DE EMPRESA EN EL APPSERVER
        /// </summary>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// EJECUTAR SQL WEB
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int Procesar(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <SUMMARY>
    /// Clase encargada del manejo de protocolo de comunicación facilita la integración entre aplicaciones distribuidas a nivel  de servicios, 
    /// esta capa de abstracción permite una serie de integraciones sin tener que modificar el código de la aplicación ni modificar las reglas del negocio, manteniendo consistencia de datos de punta a punta.
    /// </SUMMARY>

    namespace ServiceReference
    {
        [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
        [ServiceContract(Namespace = "http://kactus", SessionMode = SessionMode.Required, ConfigurationName = "ServiceReference.IKNmLivxdWCF")]
        public interface IAppServerFacadeWCF
        {

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmLivxdWCF/AS_ApplyUpdatesResponse")]
            [ServiceKnownType(typeof(object[]))]
            object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmLivxdWCF/AS_GetRecordsResponse")]
            [ServiceKnownType(typeof(object[]))]
            object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmLivxdWCF/AS_DataRequestResponse")]
            [ServiceKnownType(typeof(object[]))]
            object AS_DataRequest(string ProviderName, object[] Data);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmLivxdWCF/AS_GetProviderNamesResponse")]
            [ServiceKnownType(typeof(object[]))]
            object AS_GetProviderNames();

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmLivxdWCF/AS_GetParamsResponse")]
            [ServiceKnownType(typeof(object[]))]
            object AS_GetParams(string ProviderName, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmLivxdWCF/AS_RowRequestResponse")]
            [ServiceKnownType(typeof(object[]))]
            object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/AS_Execute", ReplyAction = "http://kactus/IKNmLivxdWCF/AS_ExecuteResponse")]
            [ServiceKnownType(typeof(object[]))]
            void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmLivxdWCF/ProgramLoginResponse")]
            [ServiceKnownType(typeof(object[]))]
            int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/Generic", ReplyAction = "http://kactus/IKNmLivxdWCF/GenericResponse")]
            [ServiceKnownType(typeof(object[]))]
            int Generic(object[] pDataIN, out object[] pDataOUT);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmLivxdWCF/BuscarFechaServidorResponse")]
            DateTime BuscarFechaServidor();

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmLivxdWCF/ActualizarSalidasResponse")]
            void ActualizarSalidas(string pStCodProg);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmLivxdWCF/BuscarPathProgramaArregloResponse")]
            [ServiceKnownType(typeof(object[]))]
            void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmLivxdWCF/GenerarRMTResponse")]
            [ServiceKnownType(typeof(object[]))]
            Int32 GenerarRMT(object[] pDataIN);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmLivxdWCF/AsignaEmpresaResponse")]
            [ServiceKnownType(typeof(object[]))]
            void AsignaEmpresa(object[] pDataIN);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmLivxdWCF/EjecutarSQLResponse")]
            [ServiceKnownType(typeof(object[]))]
            int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

            [OperationContract(Action = "http://kactus/IKNmLivxdWCF/Procesar", ReplyAction = "http://kactus/IKNmLivxdWCF/ProcesarResponse")]
            [ServiceKnownType(typeof(object[]))]
            int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError);
        }
    }
}
