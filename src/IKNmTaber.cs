/*
 * Declares the COM-visible contract that KNmTaber implements: server setup, login, generic calls,
 * server date lookup and SQL execution. Each member takes loosely typed object arguments, which
 * the implementation casts to object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmTaberBD
{
    [Guid("365C3A7C-FA84-4CD6-87D3-2D379610745D"), ComVisible(true)]
    public interface IKNmTaber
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
