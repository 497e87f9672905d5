/*
 * Main keeps one KNmTaber for the whole run and disposes it on leaving the using block, the early
 * return after a refused login included. The rows given to AS_ApplyUpdates under "Clientes" are
 * what AS_GetRecords then asks for, with the same ownerData passed by reference to both.
 */
using System;
using System.Linq;
using KNmTaberBD;

/// <summary>
/// Does the desktop client's part: creates KNmTaber, logs in, calls a few members and prints each
/// answer. Arguments: host:port, service, user, password.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        using (KNmTaber taber = new KNmTaber())
        {
            taber.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // ProgramLogin answers 1 for a refused login, with the reason in error; any other code
            // goes on.
            if (taber.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine("Ingreso rechazado: " + error);
                return;
            }
            Console.WriteLine("Ingreso: " + Texto(datos) + " " + error);
            Console.WriteLine("Fecha del servidor: " + taber.BuscarFechaServidor());
            object eco;
            int cantidad = taber.Generic(new object[] { "hola", 42 }, out eco);
            Console.WriteLine("Generic: " + cantidad + " " + Texto(eco));
            object ownerData = null;
            int errores;
            taber.AS_ApplyUpdates("Clientes", new object[] { "Ana", "Luis" }, 0, out errores, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
            object parametros = DBNull.Value;
            int registros;
            object resultado = taber.AS_GetRecords("Clientes", -1, out registros, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + registros + " " + Texto(resultado));
            Console.WriteLine("AS_GetProviderNames: " + taber.AS_GetProviderNames());
        }
    }

    static string Texto(object valor)
    {
        // Arrays print recursively in braces, so {"hola", 42} gives {hola, 42}; Convert.ToString
        // turns null into an empty string.
        return valor is object[] arreglo ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : Convert.ToString(valor);
    }
}
