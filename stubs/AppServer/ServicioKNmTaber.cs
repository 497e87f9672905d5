// Part of the application-server stand-in: the service behind one session. Its answers are computed
// from the input; no database stands behind it. The providers live in the Servidor's store, shared by
// every session for the life of the stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmTaberBD.ServiceReference;

namespace KNmTaberBD.AppServer
{
    class Proveedor
    {
        public object Datos;
        public string CommandText;
        public object Params;
    }

    class ServicioKNmTaber : IKNmTaberWCF
    {
        readonly Dictionary<string, Proveedor> proveedores;
        string usuario;
        string programa;
        object empresa;

        public ServicioKNmTaber(Dictionary<string, Proveedor> proveedores)
        {
            this.proveedores = proveedores;
        }

        /// <summary>
        /// A session has no login until ProgramLogin succeeds; every other operation before that is refused.
        /// </summary>
        public void Validar(string operacion)
        {
            if (usuario == null && operacion != nameof(ProgramLogin))
            {
                throw new InvalidOperationException("No hay una sesión iniciada: llame primero a ProgramLogin");
            }
        }

        Proveedor Buscar(string nombre, bool crear)
        {
            lock (proveedores)
            {
                Proveedor proveedor;
                if (!proveedores.TryGetValue(nombre, out proveedor))
                {
                    if (!crear)
                    {
                        throw new InvalidOperationException("Proveedor desconocido: " + nombre);
                    }
                    proveedor = proveedores[nombre] = new Proveedor();
                }
                return proveedor;
            }
        }

        void MostrarSesion()
        {
            Console.WriteLine("Sesión de " + usuario + ": programa " + programa + ", empresa " + empresa);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string nombre = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(nombre))
            {
                pDataOUT = new object[0];
                pStError = "Usuario no indicado";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            programa = pStCodProg;
            MostrarSesion();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)("/programas/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
            MostrarSesion();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Buscar(ProviderName, true).Datos = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object datos = Buscar(ProviderName, false).Datos;
            RecsOut = datos is object[] registros ? registros.Length : 1;
            return datos;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor proveedor = Buscar(ProviderName, true);
            proveedor.CommandText = CommandText;
            proveedor.Params = Params;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Buscar(ProviderName, false).Params;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public object AS_GetProviderNames()
        {
            lock (proveedores)
            {
                return string.Join(",", proveedores.Keys);
            }
        }
    }
}
