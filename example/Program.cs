/*
 * Connects a KNmChegi client to the server named by the first two arguments and signs in with the
 * last two. Only when sign-in returns 0 does it assign a company, run three SQL statements, read
 * the table back as a provider and ask for the server date, printing each result. The client is
 * disposed either way.
 */
using System;
using KNmChegiBD;

namespace Example
{
    /// <summary>
    /// Plays the COM client: Example.exe HOST PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmChegi server = new KNmChegi();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + (login == 0 ? " " + string.Join(" ", (object[])dataOut) : " " + error));
            if (login == 0)
            {
                server.AsignaEmpresa(new object[] { "EMPRESA1" });
                foreach (string sql in new[] { "CREATE TABLE IF NOT EXISTS CIUDADES (ID INTEGER, NOMBRE TEXT)",
                    "INSERT INTO CIUDADES VALUES (1, 'Bogota'), (2, 'Medellin')", "SELECT ID, NOMBRE FROM CIUDADES" })
                {
                    int rs = server.EjecutarSQL(new object[] { sql }, out dataOut, out error);
                    Console.Write("EjecutarSQL: " + rs + " " + error);
                    // Each element of dataOut is read as one row, an object array of column
                    // values, so the cast needs an array even when a statement fails.
                    foreach (object[] row in (object[])dataOut)
                        Console.Write(" [" + string.Join(", ", row) + "]");
                    Console.WriteLine();
                }
                int recsOut;
                object parameters = DBNull.Value, ownerData = null;
                // Count -1 asks for every row, and parameters starts as DBNull.Value for a command
                // with no placeholders.
                Console.WriteLine("AS_GetRecords: " + server.AS_GetRecords("CIUDADES", -1, out recsOut, 0, "", ref parameters, ref ownerData));
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            server.Dispose();
        }
    }
}
