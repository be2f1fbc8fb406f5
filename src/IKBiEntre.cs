/*
 * Declares the COM-visible interface that COM clients use to set the service endpoint, log in and
 * run server operations, passing data in variant arrays and receiving results through out
 * parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KBiEntreBD
{
    [ComVisible(true), Guid("E511A915-2F2D-4528-ABAF-46C94106D743")]
    public interface IKBiEntre
    {
        /// <summary>
        /// The implementing class opens its connection here, so this call comes first.
        /// </summary>
        void Set_Appserver(string host, string port);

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
