/*
 * Fills a GALVOTO database through WELTAZO and reads it back. One DataBase connection deletes and
 * re-inserts hotel EX1 and stores a document request, all inside one transaction. A second
 * DataBase sets that request's Status, and a third reads the Status back. Hotel adapts
 * BusinessBase by setting the table, key column and connection in its constructor. Main then looks
 * the hotel up by code, by name and by a filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELTAZO;

// A caller of WELTAZO: one hotel of GALVOTO as a BusinessBase.
class Hotel : BusinessBase
{
    public Hotel(string connectionString)
    {
        TableName = "Hotel";
        PrimaryKey = "Code";
        ConnectionString = connectionString;
    }

    public Hotel ByCode(string code)
    {
        // The code goes into PrimaryValue before Load runs, and returning this lets Main read Name
        // in the same expression.
        PrimaryValue = code;
        Load();
        return this;
    }

    public string Name
    {
        get { return Row["Name"].ToString(); }
    }
}

static class Program
{
    static void Main()
    {
        string connectionString = xDBSettings.GetConnectionString("GALVOTO");
        string id;
        using (DataBase db = new DataBase(connectionString))
        {
            db.OpenConnection();
            db.BeginTransaction(IsolationLevel.ReadCommitted);
            // Removing any EX1 row first lets the program run again, and keeps the lookups below
            // to the one row inserted next.
            db.ExecuteNoneQuery("DELETE FROM Hotel WHERE Code = @Code", new DataBaseParameter("@Code", "EX1"));
            db.ExecuteNoneQuery("INSERT INTO Hotel (Code, Name) VALUES (@Code, @Name)",
                new DataBaseParameter("@Code", "EX1"), new DataBaseParameter("@Name", "Example Hotel"));
            Dictionary<string, DataBaseParameter> request = new Dictionary<string, DataBaseParameter>();
            request["ResNo"] = new DataBaseParameter("@ResNo", "EX0001");
            request["DocType"] = new DataBaseParameter("@DocType", 5);
            request["Status"] = new DataBaseParameter("@Status", 0);
            // The keys name the columns and the parameters carry the values; the result is kept as
            // text in id and parsed back to an int for RecID further down.
            id = db.InsertRecord("DocReportTmp", request).ToString();
            db.CommitTransaction();
            Console.WriteLine("document request " + id + " stored");
        }

        Dictionary<string, DataBaseParameter> done = new Dictionary<string, DataBaseParameter>();
        done["Status"] = new DataBaseParameter("@Status", 1);
        new DataBase(connectionString).UpdateRecord("DocReportTmp", done, "RecID", int.Parse(id));
        using (DataBase db = new DataBase(connectionString))
        {
            db.OpenConnection();
            Console.WriteLine("its status: " + db.ExecuteScalar("SELECT Status FROM DocReportTmp WHERE RecID = @RecID", new DataBaseParameter("@RecID", int.Parse(id))));
        }

        Console.WriteLine("by code: " + new Hotel(connectionString).ByCode("EX1").Name);
        Hotel byName = new Hotel(connectionString);
        byName.Load("Name", "Example Hotel");
        Console.WriteLine("by name: " + byName.Name);
        foreach (DataRow row in new Hotel(connectionString).GetTable(new List<string> { "Code", "Name" }, "Code LIKE 'EX%'").Rows)
            Console.WriteLine("listed: " + row["Code"] + " " + row["Name"]);
    }
}
