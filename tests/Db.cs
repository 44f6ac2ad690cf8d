/*
 * Test helpers that open a new DataBase connection for each call, to GALVOTO unless TV2Other is
 * passed, run a batch or read a DataTable, and dispose of the connection afterwards; Supplier
 * reseeds the supplier row and the ParamSystem values the tests depend on.
 */
using System.Data;
using System.Linq;
using WELTAZO;

/// <summary>Seeds and reads rows through WELTAZO's DataBase, on the SQL Server stand-in.</summary>
static class Db
{
    public const string Galvoto = "Data Source=127.0.0.1,1433;Initial Catalog=GALVOTO;User ID=sa;Password=standin";
    public const string TV2Other = "Data Source=127.0.0.1,1433;Initial Catalog=TV2Other;User ID=sa;Password=standin";

    public static void Run(string sql, string connection = Galvoto)
    {
        using (var db = new DataBase(connection))
        {
            db.OpenConnection();
            db.ExecuteNoneQuery(sql);
        }
    }

    public static DataTable Rows(string sql, string connection = Galvoto)
    {
        using (var db = new DataBase(connection))
        {
            db.OpenConnection();
            return db.ExecuteDataTable(sql);
        }
    }

    /// <summary>The first column of a query's rows.</summary>
    public static object[] Column(string sql, string connection = Galvoto) =>
        Rows(sql, connection).Rows.Cast<DataRow>().Select(r => r[0]).ToArray();

    /// <summary>A supplier that CheckService accepts: SUP1 / pw.</summary>
    public static void Supplier(string customRegId = "")
    {
        // Deletes every supplier and leaves only SUP1 with password pw. It also sets CustomRegID,
        // empty unless given, and blanks the SMTP server and the notification mail lists.
        Run("DELETE FROM Supplier INSERT INTO Supplier (Code, ConPas, AllowSendRes, SendType, email2) VALUES ('SUP1', 'pw', 'Y', '3', 'sup1@example.com') " +
            "UPDATE ParamSystem SET CustomRegID = '" + customRegId + "', SMTPServer = '', SystemAdminMails = '', SejourImportNotificationMails = ''");
    }
}
