// Logs in to the application server, writes two rows with EjecutarSQL and reads them back with
// AS_GetRecords. Arguments: server (host:port), service, user.
using System;
using System.Text;
using KNmDiasnBD;

class Program
{
    static void Main(string[] args)
    {
        // The using block disposes the client when Main ends, including the early return after a
        // failed login.
        using (KNmDiasn diasn = new KNmDiasn())
        {
            diasn.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // Any result other than 0 is a failed login, and the server's text is printed.
            if (diasn.ProgramLogin(new object[] { args[2], "" }, out dataOut, out error) != 0)
            {
                Console.WriteLine(error);
                return;
            }
            diasn.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS EJEMPLO (id, name)" }, out dataOut, out error);
            // The values after the SQL bind in order to @p1 to @p4, so this inserts the rows (1,
            // uno) and (2, dos).
            diasn.EjecutarSQL(new object[] { "INSERT INTO EJEMPLO VALUES (@p1, @p2), (@p3, @p4)", 1, "uno", 2, "dos" }, out dataOut, out error);

            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            // A null CommandText reads the whole EJEMPLO table; the packet is decoded below as
            // UTF-8 bytes.
            object packet = diasn.AS_GetRecords("EJEMPLO", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine(recsOut + " rows:");
            Console.WriteLine(Encoding.UTF8.GetString((byte[])packet));
        }
    }
}
