/*
 * Drives the WELTAZO data layer against a real table: raw DataBase queries, transactions, record
 * inserts and updates, BusinessBase loading and transaction sharing, and connection strings read
 * from a settings file. xUnit builds a new instance for each test, so the constructor reseeds the
 * table before every test. Each expected list below follows from the seed rows Apple 1.50, Bread
 * 2.25 and Cheese 7.00, plus the rows the test itself adds.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using WELTAZO;
using Xunit;

/// <summary>WELTAZO as a caller uses it, on the test's own table WeltazoItem of GALVOTO.</summary>
public class WeltazoTests
{
    /// <summary>
    /// The constructor supplies the table, key column and connection that the inherited load and
    /// transaction methods work on.
    /// </summary>
    class Item : BusinessBase
    {
        public Item(object key = null)
        {
            TableName = "WeltazoItem";
            PrimaryKey = "ID";
            ConnectionString = Db.Galvoto;
            PrimaryValue = key;
        }

        public string Name => Row["Name"].ToString();
        public object Key => PrimaryValue;
    }

    public WeltazoTests()
    {
        // DELETE keeps the identity counter running, so IDs change from run to run and the tests
        // look them up by Code instead of assuming 1, 2, 3.
        Db.Run(@"IF OBJECT_ID('WeltazoItem') IS NULL CREATE TABLE WeltazoItem (ID int IDENTITY(1,1) PRIMARY KEY, Code nvarchar(10), Name nvarchar(50), Price decimal(10,2))
            DELETE FROM WeltazoItem INSERT INTO WeltazoItem (Code, Name, Price) VALUES ('A', 'Apple', 1.50), ('B', 'Bread', 2.25), ('C', 'Cheese', 7.00)");
        Db.Run("CREATE OR ALTER PROCEDURE WeltazoItemsFrom @MinPrice decimal(10,2) AS SELECT Code FROM WeltazoItem WHERE Price >= @MinPrice ORDER BY Code");
    }

    /// <summary>
    /// Returns the Code column in row order, so each comparison also checks the ORDER BY.
    /// </summary>
    static object[] Codes(DataTable table) => table.Rows.Cast<DataRow>().Select(r => r["Code"]).ToArray();

    static DataBase Open()
    {
        var db = new DataBase(Db.Galvoto);
        Assert.True(db.OpenConnection());
        return db;
    }

    [Fact]
    public void DataBaseRunsAQueryEachWay()
    {
        new DataBase(Db.Galvoto).Dispose();
        using (var db = Open())
        {
            Assert.Equal(new object[] { "B" }, Codes(db.ExecuteDataTable("SELECT Code FROM WeltazoItem WHERE Name = @Name", new DataBaseParameter("@Name", "Bread"))));
            // MinPrice 2 keeps Bread at 2.25 and Cheese at 7.00 and drops Apple at 1.50.
            Assert.Equal(new object[] { "B", "C" }, Codes(db.ExecuteSPDataTable("WeltazoItemsFrom", new DataBaseParameter("@MinPrice", 2m))));
            Assert.Equal(3, (int)db.ExecuteScalar("SELECT COUNT(*) FROM WeltazoItem", CommandType.Text));
            // The parameter stays on the object: the next four calls pass none and still bind
            // @Min.
            db.Parameters.Add("@Min", new DataBaseParameter("@Min", 2m));
            Assert.Equal(new object[] { "B", "C" }, Codes(db.ExecuteDataTable("SELECT Code, Price FROM WeltazoItem WHERE Price >= @Min ORDER BY Code")));
            Assert.Equal(new object[] { "B", "C" }, Codes(db.ExecuteDataset1("SELECT Code FROM WeltazoItem WHERE Price >= @Min ORDER BY Code").Tables[0]));
            Assert.Equal(7.00m, db.ExecuteScalar("SELECT MAX(Price) FROM WeltazoItem WHERE Price >= @Min"));
            using (var reader = db.ExecuteReader("SELECT Name FROM WeltazoItem WHERE Price >= @Min ORDER BY Name"))
            {
                var names = new List<string>();
                while (reader.Read()) names.Add(reader.GetString(0));
                Assert.Equal(new[] { "Bread", "Cheese" }, names);
            }
            // The identity comes back boxed as decimal, so it must be unboxed as decimal.
            decimal id = (decimal)db.ExecuteAndGetIdentity("INSERT INTO WeltazoItem (Code) VALUES (@Code)", new DataBaseParameter("@Code", "D"));
            Assert.Equal(id, (int)db.ExecuteScalar("SELECT ID FROM WeltazoItem WHERE Code = 'D'"));
        }
    }

    [Fact]
    public void ARollbackLeavesNothingAndACommitKeepsIt()
    {
        // Rollback runs first, then commit; the final list holds a single Kiwi, so the rolled back
        // row left nothing and the committed one stayed.
        foreach (bool commit in new[] { false, true })
            using (var db = Open())
            {
                db.BeginTransaction(IsolationLevel.ReadCommitted);
                Assert.Equal(1, db.ExecuteNoneQuery("INSERT INTO WeltazoItem (Code) VALUES (@Code)", new DataBaseParameter("@Code", "K")));
                // Opening again inside the transaction must still report success, and the reader
                // after it must see the uncommitted row.
                Assert.True(db.OpenConnection());
                int id;
                using (var reader = db.ExecuteReader("SELECT ID FROM WeltazoItem WHERE Code = @Code", new DataBaseParameter("@Code", "K")))
                {
                    Assert.True(reader.Read());
                    id = reader.GetInt32(0);
                }
                Assert.True(db.UpdateRecord("WeltazoItem", new Dictionary<string, DataBaseParameter> { ["Name"] = new DataBaseParameter("@Name", "Kiwi") }, "ID", id));
                if (commit) db.CommitTransaction(); else db.RollBackTransaction();
            }
        Assert.Equal(new object[] { "Apple", "Bread", "Cheese", "Kiwi" }, Db.Column("SELECT Name FROM WeltazoItem ORDER BY Name"));
    }

    [Fact]
    public void InsertRecordGivesTheNewIdentityAndUpdateRecordChangesThatRow()
    {
        string id;
        using (var db = Open())
            id = (string)db.InsertRecord("WeltazoItem", new Dictionary<string, DataBaseParameter> { ["Code"] = new DataBaseParameter("@Code", "D"), ["Name"] = new DataBaseParameter("@Name", "Dates") });
        // InsertRecord hands the identity back as a string, so the int column is compared through
        // ToString.
        Assert.Equal(id, Db.Column("SELECT ID FROM WeltazoItem WHERE Code = 'D'")[0].ToString());
        // The test expects a DataBase that was never opened to update the row.
        Assert.True(new DataBase(Db.Galvoto).UpdateRecord("WeltazoItem", new Dictionary<string, DataBaseParameter> { ["Name"] = new DataBaseParameter("@Name", "Figs") }, "ID", int.Parse(id)));
        Assert.Equal(new object[] { "Apple", "Bread", "Cheese", "Figs" }, Db.Column("SELECT Name FROM WeltazoItem ORDER BY Name"));
        // No row has ID -1, so UpdateRecord must report false when no row matches.
        Assert.False(new DataBase(Db.Galvoto).UpdateRecord("WeltazoItem", new Dictionary<string, DataBaseParameter> { ["Name"] = new DataBaseParameter("@Name", "None") }, "ID", -1));
    }

    [Fact]
    public void BusinessBaseLoadsOneRowEachWay()
    {
        object bread = Db.Column("SELECT ID FROM WeltazoItem WHERE Code = 'B'")[0];
        var item = new Item(bread);
        // Only Apple is under 2; Load() below must still find Bread, so this load may not replace
        // the constructor's key.
        item.Load("SELECT * FROM WeltazoItem WHERE Price < 2");
        Assert.Equal("Apple", item.Name);
        item.Load();
        Assert.Equal("Bread", item.Name);
        item.Load("Code", "C");
        Assert.Equal("Cheese", item.Name);
        var table = new Item().GetTable(new List<string> { "ID", "Code", "Name" }, "Price > 2");
        Assert.Equal(2, table.Rows.Count);
        var fromRow = new Item();
        fromRow.Load(table.Rows[0]);
        Assert.Equal(table.Rows[0]["ID"], fromRow.Key);
    }

    [Fact]
    public void RegisteredObjectsRunInTheTransactionOfTheirParent()
    {
        foreach (bool commit in new[] { false, true })
        {
            var parent = new Item();
            parent.BeginTransaction();
            var child = new Item();
            parent.RegisterObject(child);
            // One batch inserts and then selects; Tea showing here and through the parent means
            // both ran in the parent's open transaction.
            child.Load("INSERT INTO WeltazoItem (Code, Name) VALUES ('T', 'Tea') SELECT * FROM WeltazoItem WHERE Code = 'T'");
            Assert.Equal("Tea", child.Name);
            parent.Load("Code", "T");
            Assert.Equal("Tea", parent.Name);
            if (commit) parent.CommitTransaction(); else parent.RollBackTransaction();
            // Each pass starts with no T row because the rolled back pass left none, and the
            // committed pass leaves one.
            Assert.Equal(commit ? 1 : 0, Db.Column("SELECT ID FROM WeltazoItem WHERE Code = 'T'").Length);
        }
    }

    [Fact]
    public void xDBSettingsReadsDBSettingsXmlInTheWorkingFolder()
    {
        File.WriteAllText("DBSettings.xml", "<DBSettings><ConnectionString Name=\"GALVOTO\" Value=\"" + Db.Galvoto + "\" />" +
            "<ConnectionString Name=\"TV2Other\" Value=\"" + Db.TV2Other + "\" /></DBSettings>");
        Assert.Equal(new Dictionary<string, string> { ["GALVOTO"] = Db.Galvoto, ["TV2Other"] = Db.TV2Other }, xDBSettings.GetConnectionStrings());
        Assert.Equal(Db.TV2Other, xDBSettings.GetConnectionString("TV2Other"));
        // An unknown name gives empty text.
        Assert.Equal("", xDBSettings.GetConnectionString("Other"));
    }
}
