/*
 * Declares the COM-visible interface, with a fixed GUID, that KFdSesio implements. Its members
 * take and return plain object values so COM callers can pass variants, which KFdSesio casts to
 * object[] where the service needs arrays.
 */
using System.Runtime.InteropServices;
namespace KFdSesioBD
{
    [ComVisible(true)]
    [Guid("BFDBC123-D821-4B74-BF03-FA93B93558F0")]
    public interface IKFdSesio
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
