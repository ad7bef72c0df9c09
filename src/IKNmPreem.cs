/*
 * Declares the COM-visible contract KNmPreem implements beside its AS_ members. Set_Appserver and
 * ProgramLogin set up the session, and the other calls take arrays typed as plain object where the
 * service expects object[], which KNmPreem casts before forwarding.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmPreemBD
{
    [ComVisible(true)]
    [Guid("1E4C554A-6F8B-48FF-A7BC-F2449AA83AF6")]
    public interface IKNmPreem
    {
        void Set_Appserver(string valueA, string valueB);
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
