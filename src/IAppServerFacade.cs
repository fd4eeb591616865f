/*
 * Declares the COM-visible calls that KNmDiasn offers next to the Midas provider calls: pointing
 * the client at a server and service, logging in, and passing object arrays to the remote generic,
 * SQL, date, company and program-path operations.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmDiasnBD {
    [ComVisibleAttribute(true),Guid("76DB2D54-973A-41F0-914B-CE2588E58A71")]
    public interface IAppServerFacade
    {
        void Set_Appserver(string server, string service);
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
