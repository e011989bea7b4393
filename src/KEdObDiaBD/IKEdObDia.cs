/*
 * Declares the COM interface for the class's own operations, while the provider calls come from
 * IAppServer. Each mirrors an IKEdObDiaWCF operation but takes object where the service expects
 * object[].
 */
using System;
using KactusDiscovery;
using KEdObDiaBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KEdObDiaBD
{
    [ComVisible(true)]
    [Guid("3459AB7E-C5DF-416C-95CA-007A1D4C1EF5")]
    public interface IKEdObDia
    {
        /// <summary>
        /// Must be called first, since it creates the channel every other method uses.
        /// </summary>
        void Set_Appserver(string host, string port);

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
