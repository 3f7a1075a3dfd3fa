/*
 * Declares the COM-visible contract for the login, generic, server-date, program-path, company and
 * SQL calls. The fixed Guid identifies it to COM clients, and most members take loosely typed
 * object values that the implementation casts to object arrays.
 */
namespace AppServerClient
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("5500BE94-1274-4B9E-8AD5-1E5EB239A27F")]
    public interface IAppServerBridge
    {
        void Set_Appserver(string server,string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
      
    }
}
