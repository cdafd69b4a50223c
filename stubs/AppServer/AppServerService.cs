// Stand-in for the application server's service: each operation of the library's contract works
// on one SQLite database in memory, shared by all sessions. Its sign-in accepts any non-empty pair.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using KNmChegiBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance per session, so the company set by AsignaEmpresa stays with its session.
    /// Results of the object-typed Midas calls are strings, which Mono's WCF can send back; Mono
    /// only sends a fault's own message when exception details are included.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static readonly SqliteConnection db = Open();
        private string company = "";

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (SqliteCommand command = new SqliteCommand(
                "CREATE TABLE SALIDAS (PROGRAMA TEXT, EMPRESA TEXT, FECHA DATETIME); CREATE TABLE RMT (ITEM TEXT)", connection))
                command.ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// Runs sql with values bound to its ? placeholders in order; names gets the result's
        /// columns (none for a statement) and affected the rows it changed, from total_changes(),
        /// since the reader's count keeps the last change's for a statement that changes none.
        /// </summary>
        private static List<object[]> Query(string sql, object[] values, out string[] names, out int affected)
        {
            List<object[]> rows = new List<object[]>();
            lock (db)
            {
                long before = TotalChanges();
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        names = new string[reader.FieldCount];
                        for (int i = 0; i < names.Length; i++)
                            names[i] = reader.GetName(i);
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                }
                affected = (int)(TotalChanges() - before);
            }
            return rows;
        }

        private static long TotalChanges()
        {
            using (SqliteCommand command = new SqliteCommand("SELECT total_changes()", db))
                return (long)command.ExecuteScalar();
        }

        private static List<object[]> Query(string sql, out string[] names, params object[] values)
        {
            int affected;
            return Query(sql, values, out names, out affected);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Writes rows as a Midas XML data packet: METADATA/FIELDS names the columns and ROWDATA
        /// holds a ROW per row, one attribute per column.
        /// </summary>
        private static string Packet(string[] names, List<object[]> rows)
        {
            XElement fields = new XElement("FIELDS");
            foreach (string name in names)
                fields.Add(new XElement("FIELD", new XAttribute("attrname", XmlConvert.EncodeLocalName(name)),
                    new XAttribute("fieldtype", "string")));
            XElement rowData = new XElement("ROWDATA");
            foreach (object[] row in rows)
            {
                XElement element = new XElement("ROW");
                for (int i = 0; i < names.Length; i++)
                    element.Add(new XAttribute(XmlConvert.EncodeLocalName(names[i]), Convert.ToString(row[i], CultureInfo.InvariantCulture)));
                rowData.Add(element);
            }
            return new XElement("DATAPACKET", new XAttribute("Version", "2.0"), new XElement("METADATA", fields), rowData)
                .ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The provider's rows whose first column equals key, as a data packet.
        /// </summary>
        private static string ProviderRows(string provider, object key)
        {
            string[] names;
            List<object[]> rows = Query("SELECT * FROM " + Quote(provider), out names);
            string text = Convert.ToString(key, CultureInfo.InvariantCulture);
            rows.RemoveAll(row => Convert.ToString(row[0], CultureInfo.InvariantCulture) != text);
            return Packet(names, rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<string> errors = new List<string>();
            foreach (string statement in Convert.ToString(Delta).Split(';'))
            {
                if (statement.Trim().Length == 0)
                    continue;
                try
                {
                    string[] names;
                    Query(statement, out names);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string[] names;
            int affected;
            List<object[]> rows = Query(CommandText.Length == 0 ? "SELECT * FROM " + Quote(ProviderName) : CommandText,
                Params, out names, out affected);
            if (Count >= 0 && rows.Count > Count)
                rows.RemoveRange(Count, rows.Count - Count);
            RecsOut = rows.Count;
            return Packet(names, rows);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return ProviderRows(ProviderName, Data[0]);
        }

        public object AS_GetProviderNames()
        {
            string[] names;
            List<string> tables = new List<string>();
            foreach (object[] row in Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", out names))
                tables.Add((string)row[0]);
            return string.Join(",", tables);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            string[] names;
            Query("SELECT * FROM " + Quote(ProviderName) + " LIMIT 0", out names);
            return string.Join(",", names);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return ProviderRows(ProviderName, Row);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                string[] names;
                Query(CommandText, out names);
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]), password = Convert.ToString(pDataIN[1]);
            if (user.Length == 0 || password.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave en blanco, ingrese ambos datos";
                return 1;
            }
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[pDataIN.Length + 1];
            pDataOUT[0] = company;
            pDataIN.CopyTo(pDataOUT, 1);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            string[] names;
            Query("INSERT INTO SALIDAS (PROGRAMA, EMPRESA, FECHA) VALUES (?, ?, ?)", out names, pStCodProg, company, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = Path.Combine(Environment.CurrentDirectory, pArrPrograma[i] + ".exe") + " " + pStParams;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            string[] names;
            foreach (object item in pDataIN)
                Query("INSERT INTO RMT (ITEM) VALUES (?)", out names, item);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                string[] names;
                int affected;
                List<object[]> rows = Query(Convert.ToString(pDataIN[0]), new object[0], out names, out affected);
                pDataOUT = rows.ConvertAll(row => (object)row).ToArray();
                return names.Length > 0 ? rows.Count : affected;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return -1;
            }
        }
    }
}
