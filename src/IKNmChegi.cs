/*
 * Declares the COM-visible interface, under a fixed GUID, for the operations beyond
 * Midas.IAppServer that KNmChegi passes to the remote service. Array arguments are typed object so
 * COM callers can pass variants, which the implementation casts to object[].
 */
using System;
using System.Runtime.InteropServices;

namespace KNmChegiBD
{
    [Guid("5126A442-6860-4BFA-B411-52800FA6B935")]
    [ComVisible(true)]
    public interface IKNmChegi
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua
            , out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }



}
