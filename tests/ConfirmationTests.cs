/*
 * Tests of the supplier confirmation SOAP methods. The constructor wipes the GALVOTO tables these
 * methods touch and seeds the supplier SUP1 and one reservation, R0001, with a hotel and a
 * transfer awaiting confirmation and one extra service on the hotel. xUnit builds a new instance
 * for each test, so every test starts from these rows. Each test calls Service1 through Soap.Call
 * and then checks the returned strings, the rows read back through Db and the mails caught by an
 * Smtp instance. The last test works on the claim and orders tables of the TV2Other database
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObleDor;
using Xunit;

/// <summary>The supplier's confirmations: UpdConf, UpdConfNew, and the claims and orders of
/// TV2Other.</summary>
public class ConfirmationTests
{
    /// <summary>
    /// RecIDs of the two seeded ResService rows; transfer is taken as hotel + 1, which relies on
    /// the one INSERT giving the two rows consecutive RecIDs.
    /// </summary>
    readonly int hotel, transfer;

    // R0001, led by Ali Kaya, of agency AG1 (user AU1), with a hotel and a transfer awaiting
    // confirmation; the hotel has an extra service.
    public ConfirmationTests()
    {
        Db.Supplier();
        // A single batch, so every table a test reads is reset before each test. The Agency rows
        // make AG0 the third column of AG1, and the theory below expects mail to reach AG0's
        // address once AG1's own address is blank. The extra service is tied to the hotel by
        // taking its ServiceID from the hotel's RecID.
        Db.Run(@"DELETE FROM ResMain DELETE FROM ResService DELETE FROM ResServiceExt DELETE FROM ResCust DELETE FROM SupConfLog
            DELETE FROM ParamReser DELETE FROM Agency DELETE FROM AgencyUser DELETE FROM Location
            INSERT INTO ParamReser VALUES ('', 'Y') INSERT INTO Location VALUES (1, 'IST', 'Istanbul', 90), (2, 'AYT', 'Antalya', 90)
            INSERT INTO Agency VALUES ('AG1', 'agency@example.com', 'AG0', 1), ('AG0', 'main@example.com', '', 1)
            INSERT INTO AgencyUser VALUES ('AG1', 'AU1', 'user@example.com', 'Y')
            INSERT INTO ResMain (ResNo, Market, Agency, AgencyUser, BegDate, EndDate, DepCity, ArrCity, ResStat, ConfStat)
            VALUES ('R0001', '', 'AG1', 'AU1', '2025-06-01', '2025-06-08', 1, 2, 0, 0)
            INSERT INTO ResCust (ResNo, CustNo, SurName, Name, Leader) VALUES ('R0001', 1, 'Kaya', 'Ali', 'Y'), ('R0001', 2, 'Kaya', 'Ece', 'N')
            INSERT INTO ResService (ResNo, SeqNo, ServiceType, Service, Supplier, AllotType, StatSer, StatConf)
            VALUES ('R0001', 1, 'HOTEL', 'H1', 'SUP1', 'O', 0, 0), ('R0001', 2, 'TRANSFER', 'T1', 'SUP1', NULL, 0, 0)
            INSERT INTO ResServiceExt (ResNo, ServiceID, ExtService, StatSer, StatConf) SELECT ResNo, RecID, 'GALA', 0, 0 FROM ResService WHERE ServiceType = 'HOTEL'");
        hotel = (int)Db.Column("SELECT RecID FROM ResService WHERE ServiceType = 'HOTEL'")[0];
        transfer = hotel + 1;
    }

    /// <summary>
    /// Defaults to password "pw", which Db.Supplier seeds for SUP1, so only calls that pass another
    /// value are refused.
    /// </summary>
    static string UpdConf(int recId, string stat, string pass = "pw") => Soap.Call<string>(Soap.Service1, "UpdConf",
        "RecID", recId.ToString(), "SeldarioStat", stat, "UserCode", "SUP1", "UserPass", pass, "TvNote", "fine", "SeldarioUser", "mehmet");

    [Fact]
    public void UpdConfConfirmsTheServiceAndMailsTheAgencyUser()
    {
        var smtp = new Smtp();
        // With a wrong password the answer is "CheckUser"; the two SupConfLog rows found later
        // show that this call logged nothing.
        Assert.Equal("CheckUser", UpdConf(hotel, "E", "wrong"));
        Assert.Equal("OK", UpdConf(hotel, "E"));
        // After "E" on the hotel, its StatConf is 1 and the transfer stays at 0; ResMain.ConfStat
        // stays 0 until the transfer is confirmed too, and then turns to 1.
        Assert.Equal(new object[] { 1, 0 }, Db.Column("SELECT StatConf FROM ResService ORDER BY SeqNo"));
        Assert.Equal(0, Db.Column("SELECT ConfStat FROM ResMain")[0]);
        Assert.Equal("OK", UpdConf(transfer, "E"));
        Assert.Equal(1, Db.Column("SELECT ConfStat FROM ResMain")[0]);
        Assert.Equal(new object[] { "E", "E" }, Db.Column("SELECT SejourConfStat FROM SupConfLog WHERE Supplier = 'SUP1' AND ResNo = 'R0001'"));
        // One mail is expected for each successful call, so two in all, and the first one goes to
        // the agency user's address.
        Assert.Equal(2, smtp.Messages.Count);
        Assert.Contains("To: user@example.com", smtp.Messages[0]);
        Assert.Contains("Subject: Changed Information For Reservation Number =R0001", smtp.Messages[0]);
        Assert.Contains("Istanbul -> Antalya", smtp.Messages[0]);
        Assert.Contains("Kaya Ali", smtp.Messages[0]);
    }

    /// <summary>
    /// Each case changes the seed before the call: with no agency user the mail goes to the agency;
    /// if the agency address is also blank it goes to AG0; AgencyType 2, CustomRegID '0970801' or
    /// AgencyMailResChg 'N' each mean no mail at all (null).
    /// </summary>
    [Theory]
    [InlineData("UPDATE ResMain SET AgencyUser = ''", "agency@example.com")]
    [InlineData("UPDATE ResMain SET AgencyUser = '' UPDATE Agency SET EMail1 = '' WHERE Code = 'AG1'", "main@example.com")]
    [InlineData("UPDATE ResMain SET AgencyUser = '' UPDATE Agency SET AgencyType = 2", null)]
    [InlineData("UPDATE ParamSystem SET CustomRegID = '0970801'", null)]
    [InlineData("UPDATE ParamReser SET AgencyMailResChg = 'N'", null)]
    public void UpdConfMailsTheAgencyOrItsMainOffice(string change, string to)
    {
        var smtp = new Smtp();
        Db.Run(change);
        Assert.Equal("OK", UpdConf(hotel, "H"));
        // Refusing with "H" also sets the hotel's extra service to StatConf 2, unlike UpdConfNew,
        // which leaves it at 0.
        Assert.Equal(2, Db.Column("SELECT StatConf FROM ResServiceExt")[0]);
        // Takes the address after "To: " from each message; SingleOrDefault gives null when no
        // mail was sent and throws if more than one was.
        Assert.Equal(to, smtp.Messages.Select(m => m.Split('\n').First(l => l.StartsWith("To: ")).Substring(4).Trim()).SingleOrDefault());
    }

    [Fact]
    public void UpdConfAnswersForADeletedService()
    {
        // hotel + 100 matches no ResService row, which is how a deleted service is reached.
        Assert.StartsWith("This Reservation can be deleted or entered again", UpdConf(hotel + 100, "E"));
    }

    /// <summary>
    /// In each tuple, RecID is the caller's own number and comes back in the result, TvID is the
    /// ResService RecID and NewVal is the status letter.
    /// </summary>
    static List<TSanConfResult> UpdConfNew(string pass, params (int RecID, int TvID, string NewVal)[] items) =>
        Soap.Call<List<TSanConfResult>>(Soap.Service1, "UpdConfNew", "SanConf", items.Select(i => new TSanConf { RecID = i.RecID, TvID = i.TvID, NewVal = i.NewVal }).ToList(),
            "UserCode", "SUP1", "UserPass", pass, "TvNote", "");

    [Fact]
    public void UpdConfNewConfirmsOrRefusesEachService()
    {
        // A wrong password gives a single result with RecID -1, not one result per item.
        Assert.Equal((-1, "CheckUser"), UpdConfNew("wrong", (1, hotel, "E")).Select(r => (r.RecID, r.ResultMsg)).Single());
        var results = UpdConfNew("pw", (1, hotel, "E"), (2, transfer, "H"));
        Assert.Equal(new[] { (1, "OK"), (2, "OK") }, results.Select(r => (r.RecID, r.ResultMsg)));
        Assert.Equal(new object[] { 1, 2 }, Db.Column("SELECT StatConf FROM ResService ORDER BY SeqNo"));
        // Confirming the hotel turns its AllotType 'O' into 'X'; the transfer's NULL stays.
        Assert.Equal(new object[] { "X", DBNull.Value }, Db.Column("SELECT AllotType FROM ResService ORDER BY SeqNo"));
        Assert.Equal(0, Db.Column("SELECT StatConf FROM ResServiceExt")[0]);
        // ConfStat stays 0 because the transfer was refused ("H" gives StatConf 2).
        Assert.Equal(0, Db.Column("SELECT ConfStat FROM ResMain")[0]);
        Assert.Equal(new object[] { "E", "H" }, Db.Column("SELECT SejourConfStat FROM SupConfLog ORDER BY ServiceID"));

        // Sending the status the hotel already has, or refusing a service that is already
        // confirmed, gives a message instead of "OK".
        Assert.Equal("TourVISIO Status and Sejour Status same", UpdConfNew("pw", (3, hotel, "E")).Single().ResultMsg);
        Assert.Equal("TourVISIO Status is : OK. Please Contact Your Tour Operator.", UpdConfNew("pw", (4, hotel, "H")).Single().ResultMsg);
        Assert.StartsWith("This Reservation can be deleted", UpdConfNew("pw", (5, hotel + 100, "E")).Single().ResultMsg);
    }

    [Fact]
    public void UpdConfNewConfirmsTheReservationOnceAllItsServicesAre()
    {
        // Index 1 is the transfer's result, the last item; once both services are confirmed,
        // ConfStat becomes 1.
        Assert.Equal("OK", UpdConfNew("pw", (1, hotel, "E"), (2, transfer, "E"))[1].ResultMsg);
        Assert.Equal(1, Db.Column("SELECT ConfStat FROM ResMain")[0]);
    }

    [Fact]
    public void ClaimsAndOrdersTakeTheStatusTheLetterMapsTo()
    {
        // Status 9 marks rows that no call has touched yet.
        Db.Run("DELETE FROM claim DELETE FROM orders INSERT INTO claim VALUES (1, 9, ''), (2, 9, '') INSERT INTO orders VALUES (7, 1, 9), (8, 1, 9)", Db.TV2Other);
        // Expected mapping: H→0, W→1, S→1, E→2, N, G and Q→3. Voucher "1," with its trailing comma
        // still updates claim 1, and the comment column takes the note.
        foreach (var (letter, status) in new[] { ("H", 0), ("W", 1), ("E", 2), ("N", 3), ("G", 3), ("S", 1), ("Q", 3) })
        {
            Assert.Equal("OK", Soap.Call<string>(Soap.Service1, "UpdOtherConf", "SeldarioVoucher", "1,", "SeldarioStat", letter, "SeldarioTuropNote", "note " + letter, "UserCode", "SUP1", "UserPass", "pw"));
            Assert.Equal(new object[] { status, "note " + letter }, Db.Rows("SELECT status, comment FROM claim WHERE inc = 1", Db.TV2Other).Rows[0].ItemArray);
        }
        Assert.Equal("CheckUser", Soap.Call<string>(Soap.Service1, "UpdOtherConf", "SeldarioVoucher", "2", "SeldarioStat", "H", "SeldarioTuropNote", "x", "UserCode", "SUP1", "UserPass", "wrong"));
        Assert.Equal("CheckUser", Soap.Call<string>(Soap.Service1, "UpdOtherConfAuto", "SeldarioVoucher", "2", "SeldarioStat", "H", "SeldarioTuropNote", "x", "UserCode", "SUP1", "UserPass", "wrong"));
        Assert.Equal("CheckUser", Soap.Call<string>(Soap.Service1, "UpdOtherConfOrder", "SeldarioOrderList", "7,8", "SeldarioStat", "H", "UserCode", "SUP1", "UserPass", "wrong"));
        // After the three refused calls, claim 2 and both orders still hold their seeded values.
        Assert.Equal(new object[] { 9, "" }, Db.Rows("SELECT status, comment FROM claim WHERE inc = 2", Db.TV2Other).Rows[0].ItemArray);
        Assert.Equal(new object[] { 9, 9 }, Db.Column("SELECT status FROM orders", Db.TV2Other));
        Assert.Equal("OK", Soap.Call<string>(Soap.Service1, "UpdOtherConfAuto", "SeldarioVoucher", "2", "SeldarioStat", "E", "SeldarioTuropNote", "auto", "UserCode", "SUP1", "UserPass", "pw"));
        Assert.Equal(new object[] { 2, "auto" }, Db.Rows("SELECT status, comment FROM claim WHERE inc = 2", Db.TV2Other).Rows[0].ItemArray);
        Assert.Equal("OK", Soap.Call<string>(Soap.Service1, "UpdOtherConfOrder", "SeldarioOrderList", "7,8", "SeldarioStat", "W", "UserCode", "SUP1", "UserPass", "pw"));
        Assert.Equal(new object[] { 1, 1 }, Db.Column("SELECT status FROM orders", Db.TV2Other));
        // Claim 1 keeps 3 from the loop's last letter Q; claim 2 keeps 2 from the Auto call.
        Assert.Equal(new object[] { 3, 2 }, Db.Column("SELECT status FROM claim ORDER BY inc", Db.TV2Other));
    }
}
