/*
 * Command-line client that signs in to the application server through KFdSesio and runs one SQL
 * statement. The arguments are address, service, user, password, and the SQL as the last one. Only
 * a login status of 0 leads on to the date, provider and SQL calls, and the session is disposed
 * either way.
 */
namespace KFdSesioBD.Ejemplo
{
    /// <summary>
    /// Does the COM client's part: Ejemplo address service user password sql.
    /// </summary>
    public static class Programa
    {
        public static void Main(string[] args)
        {
            KFdSesioBD.KFdSesio sesion = new KFdSesioBD.KFdSesio();
            sesion.Set_Appserver(args[0], args[1]);
            object salida;
            string error;
            int estado = sesion.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
            System.Console.WriteLine("ProgramLogin: " + estado + " " + error);
            if (estado == 0)
            {
                System.Console.WriteLine("Fecha del servidor: " + sesion.BuscarFechaServidor());
                System.Console.WriteLine("Proveedores: " + sesion.AS_GetProviderNames());
                estado = sesion.EjecutarSQL(new object[] { args[args.Length - 1] }, out salida, out error);
                System.Console.WriteLine("EjecutarSQL: " + estado + " " + error);
                // Each element of salida is cast to object[], one row, and printed with its values
                // joined by " | ".
                foreach (object[] fila in (object[]) salida)
                    System.Console.WriteLine(string.Join(" | ", fila));
            }
            sesion.Dispose();
        }
    }
}
