// Stand-in for the real application server's service: one instance per session, its data in one
// in-memory SQLite database that lives as long as the process and is shared by every session.
// A provider is a table of it; a packet is UTF-8 text, a line a row, values joined by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmDiasnBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmDiasnWCF
    {
        static readonly SqliteConnection Db = OpenDatabase();

        string user;
        string company;

        static SqliteConnection OpenDatabase()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            foreach (string sql in new[] { "CREATE TABLE SALIDAS (program, user, time)", "CREATE TABLE RMT (id INTEGER PRIMARY KEY, data)", "CREATE TABLE PROGRAMAS (code, path)" })
            {
                new SqliteCommand(sql, db).ExecuteNonQuery();
            }
            return db;
        }

        /// <summary>
        /// Runs sql with values bound as @p1, @p2…; returns its rows, or null for a statement that
        /// returns none, and the rows it changed in affected.
        /// </summary>
        static List<object[]> Run(string sql, IList<object> values, out int affected)
        {
            lock (Db)
            using (SqliteCommand command = new SqliteCommand(sql, Db))
            {
                for (int i = 0; i < values.Count; i++)
                {
                    command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    affected = reader.RecordsAffected;
                    return reader.FieldCount == 0 ? null : rows;
                }
            }
        }

        static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static string Line(object[] row)
        {
            return string.Join("\t", row);
        }

        static byte[] Packet(IEnumerable<object[]> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(Line)));
        }

        static string[] Lines(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        void CheckLogin()
        {
            if (user == null)
            {
                throw new FaultException("Sesion no iniciada: llame primero a ProgramLogin");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            List<string> errors = new List<string>();
            foreach (string line in Lines(Delta))
            {
                string[] values = line.Split('\t');
                try
                {
                    Run("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", values.Select((value, i) => "@p" + (i + 1))) + ")", values, out _);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            List<object[]> rows = Run(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Table(ProviderName) : CommandText, Params, out _);
            if (Count >= 0 && rows.Count > Count)
            {
                rows = rows.GetRange(0, Count);
            }
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0], out _).Select(row => row[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return string.Join(",", Run("SELECT name FROM pragma_table_info(@p1) ORDER BY cid", new object[] { ProviderName }, out _).Select(row => row[0]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            string key = Lines(Row)[0].Split('\t')[0];
            return Packet(Run("SELECT * FROM " + Table(ProviderName), new object[0], out _).Where(row => Convert.ToString(row[0]) == key));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            int affected;
            Run(CommandText, Params == null || Params.Equals("") ? new object[0] : new[] { Params }, out affected);
            Params = affected;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN[0]);
            if (name == "")
            {
                pDataOUT = null;
                pStError = "Usuario requerido";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { name };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Run("INSERT INTO SALIDAS VALUES (@p1, @p2, @p3)", new object[] { pStCodProg, user, DateTime.Now }, out _);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                List<object[]> rows = Run("SELECT path FROM PROGRAMAS WHERE code = @p1", new[] { pArrPrograma[i] }, out _);
                pDataOUT[i] = rows.Count == 0 ? "" : rows[0][0] + " " + pStParams;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return Convert.ToInt32(Run("INSERT INTO RMT (data) VALUES (@p1) RETURNING id", new object[] { string.Join("\t", pDataIN) }, out _)[0][0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                int affected;
                List<object[]> rows = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out affected);
                pDataOUT = rows == null ? new object[] { affected } : rows.Select(Line).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
    }
}
