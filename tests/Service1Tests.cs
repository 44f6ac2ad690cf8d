/*
 * Calls the methods of Service1 that are not sends and checks their answers against rows that each
 * test writes first: logins, the partner code lists, flights, the journal with its send flag, and
 * the document queue. The constructor only runs Db.Supplier for the SUP1 / pw login, so each test
 * deletes and inserts the rows it depends on. Call fixes the service to Service1, while the
 * CheckService theory calls both services itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObleDor;
using Xunit;

/// <summary>The checks, code lists, flights, journal, confirmations and documents of Service1
/// (and CheckService of TVWebService).</summary>
public class Service1Tests
{
    public Service1Tests() => Db.Supplier();

    /// <summary>
    /// The arguments go on as alternating parameter names and values.
    /// </summary>
    static T Call<T>(string method, params object[] args) => Soap.Call<T>(Soap.Service1, method, args);

    [Fact]
    public void GetVersionAnswers3() => Assert.Equal(3.0, Call<double>("GetVersion"));

    [Theory]
    [InlineData(Soap.Service1)]
    [InlineData(Soap.TVWebService)]
    public void CheckServiceAcceptsOnlyASupplierThatSendsReservations(string service)
    {
        // SUP2 may send reservations but has SendType 2, and SUP3 has AllowSendRes 'N'; both are
        // refused with their correct password, and SUP1 is refused when its password differs only
        // in case.
        Db.Run("INSERT INTO Supplier (Code, ConPas, AllowSendRes, SendType) VALUES ('SUP2', 'pw2', 'Y', '2'), ('SUP3', 'pw3', 'N', '3')");
        string Check(string user, string pass) => Soap.Call<string>(service, "CheckService", "UserName", user, "Pass", pass);
        Assert.Equal("OK", Check("SUP1", "pw"));
        Assert.Equal("NO", Check("SUP1", "PW"));
        Assert.Equal("NO", Check("SUP2", "pw2"));
        Assert.Equal("NO", Check("SUP3", "pw3"));
    }

    [Fact]
    public void TheCodeListsPairEachMappedCodeWithItsName()
    {
        Db.Run(@"DELETE FROM piHotel DELETE FROM piRoom DELETE FROM piBoard DELETE FROM Hotel DELETE FROM Room DELETE FROM RoomAccom DELETE FROM Board
            INSERT INTO Hotel VALUES ('H1', 'Sea View'), ('H2', 'Blue Bay') INSERT INTO piHotel VALUES ('PH1', 'H1'), ('PH2', 'H2')
            INSERT INTO Room VALUES ('STD', 'Standard') INSERT INTO RoomAccom VALUES ('DBL', 'Double')
            INSERT INTO piRoom VALUES ('PDBL', 'PSTD', 'DBL', 'STD'), ('', 'PSUP', 'DBL', 'STD')
            INSERT INTO Board VALUES ('AI', 'All inclusive') INSERT INTO piBoard VALUES ('PAI', 'AI')");
        // Hotels come back sorted by name, so H2, Blue Bay, comes before H1.
        var hotels = Call<List<HotelExCodeList>>("GetHotelExCode", "Supplier", "SUP1", "UserCode", "SUP1", "UserPass", "pw");
        Assert.Equal(new[] { ("PH2", "H2", "Blue Bay"), ("PH1", "H1", "Sea View") }, hotels.Select(h => (h.SeldarioHotel, h.TvHotel, h.TvHotelName)));
        // The PSUP mapping has an empty partner accommodation and is left out, so a single room
        // remains.
        var room = Assert.Single(Call<List<RoomExCodeList>>("GetRoomExCode", "Supplier", "SUP1", "UserCode", "SUP1", "UserPass", "pw"));
        Assert.Equal(("PDBL", "PSTD", "DBL", "STD", "Double", "Standard"), (room.SeldarioAccom, room.SeldarioRoom, room.TvAccom, room.TvRoom, room.TvAccomName, room.TvRoomName));
        var board = Assert.Single(Call<List<BoardExCodeList>>("GetBoardExCode", "Supplier", "SUP1", "UserCode", "SUP1", "UserPass", "pw"));
        Assert.Equal(("PAI", "AI", "All inclusive"), (board.SeldarioBoard, board.TvBoard, board.TvBoardName));
        // A wrong password gives an empty list, not an error string.
        Assert.Empty(Call<List<HotelExCodeList>>("GetHotelExCode", "Supplier", "SUP1", "UserCode", "SUP1", "UserPass", "wrong"));
    }

    [Fact]
    public void FlightDaysComeByFlightNumberAndByDates()
    {
        var day = new DateTime(2025, 6, 1);
        Db.Run(@"DELETE FROM FlightDay DELETE FROM Airline DELETE FROM Location
            INSERT INTO Airline VALUES ('XQ', 'Sun Express') INSERT INTO Location VALUES (1, 'IST', 'Istanbul', 90), (2, 'AYT', 'Antalya', 90)
            INSERT INTO FlightDay VALUES ('XQ100', '2025-06-08', 'XQ', 1, 'SAW', '2025-06-08 09:30', 2, 'AYT', '2025-06-08 11:00'),
                ('XQ100', '2025-06-01', 'XQ', 1, 'SAW', '2025-06-01 09:30', 2, 'AYT', '2025-06-01 11:00'),
                ('XQ200', '2025-06-02', 'XQ', 2, 'AYT', '2025-06-02 12:00', 1, 'SAW', '2025-06-02 13:30'),
                ('XQ300', '2025-06-03', 'XQ', 2, 'AYT', '2025-06-03 12:00', 1, 'SAW', '2025-06-03 13:30')");
        // The later XQ100 row was inserted first, yet the rows come back ordered by flight date.
        var byCode = Call<List<FlightCodeList>>("GetFlightByCode", "FlightNo", "XQ100", "UserCode", "SUP1", "UserPass", "pw");
        Assert.Equal(new[] { day, day.AddDays(7) }, byCode.Select(f => f.FlyDate));
        var f0 = byCode[0];
        // DepCity is the code of Location 1, while DepAirPort is the airport stored on the flight
        // row; each time joins the flight date with its clock time.
        Assert.Equal(("XQ100", "Sun Express", "IST", "SAW", day.AddHours(9.5), "AYT", "AYT", day.AddHours(11)),
            (f0.FlightNo, f0.AirLine, f0.DepCity, f0.DepAirPort, f0.DepTime, f0.ArrCity, f0.ArrAirPort, f0.ArrTime));
        // Only flights within the date range and named in the comma list come back, so the later
        // XQ100 flight and XQ300 are left out.
        var byDate = Call<List<FlightDateList>>("GetFlightByDate", "BeginDate", day, "EndDate", day.AddDays(2), "FlightNo", "XQ100, XQ200", "UserCode", "SUP1", "UserPass", "pw");
        Assert.Equal(new[] { "XQ100", "XQ200" }, byDate.Select(f => f.FlightNo));
    }

    [Fact]
    public void TheJournalGivesUnsentPaymentsUntilTheyAreMarkedSent()
    {
        var from = new DateTime(2025, 3, 1);
        Db.Run(@"DELETE FROM Journal DELETE FROM PayType INSERT INTO PayType VALUES ('EN', 'CC', 2)
            INSERT INTO Journal (Market, Office, CP, AccountType, Account, PayDate, PayType, Amount, Cur, Allocated, InvoiceSerial, InvoiceNo,
                InvoiceDate, UseInvRate, ReceiptSerial, ReceiptNo, ReceiptDate, ReceiptPrt, FixExRate, FixExCur, Status, PayAmount, SendToAcc, Remain,
                RecType, InvPaidRate, InvPaidAmount, InstalNum, ClientName, ClientAddress, ClientZip, ClientCity, ClientCountry, TaxOffice, Reference,
                Comment, Resource, PayTime)
            VALUES ('EN', 'IST', 'C', 1, 'AG1', '2025-03-05', 'CC', 125.50, 'EUR', 100.25, 'A', 12, '2025-03-04', 'Y', 'R', 7, '2025-03-06', 'N', 1.123456,
                'USD', 'O', 125.50, 0, 25.25, 'Y', 1.5, 150.75, 3, 'Ali Kaya', 'Main St 1', '34000', 'Istanbul', 'TR', 'Kadikoy', 'REF1', 'paid', 2, '2025-03-05 10:15'),
                ('DE', 'BER', 'C', 1, 'AG2', '2025-03-06', 'CASH', 10, 'EUR', 0, '', 0, NULL, 'N', '', 0, NULL, 'N', 1, 'EUR', 'O', 10, 0, 0, 'N', 1, 0, 0,
                 '', '', '', '', '', '', '', '', 0, NULL)");
        // These three rows must never appear: one has SendToAcc 1, one has CP 'D', and one is paid
        // after the 30-day window.
        Db.Run(@"INSERT INTO Journal (Market, CP, PayDate, SendToAcc) VALUES ('EN', 'C', '2025-03-07', 1), ('EN', 'D', '2025-03-07', 0), ('EN', 'C', '2025-04-07', 0)");
        List<TTVJournalItem> Journal(string market, string pass = "pw") => Call<List<TTVJournalItem>>("GetJournal", "PayDate1", from, "PayDate2", from.AddDays(30), "Market", market, "UserCode", "SUP1", "UserPass", pass);
        Assert.Empty(Journal("", "wrong"));
        // Only the two full rows remain, ordered here by PayDate.
        Assert.Equal(new[] { "EN", "DE" }, Journal("").OrderBy(j => j.PayDate).Select(j => j.Market));
        var j1 = Assert.Single(Journal("EN"));
        Assert.Equal(("EN", "IST", 1, "AG1", from.AddDays(4), "C", 125.50m, "EUR", 100.25m, "A", 12, from.AddDays(3), "Y", "R"),
            (j1.Market, j1.Office, j1.AccountType, j1.Account, j1.PayDate, j1.PayType, j1.Amount, j1.Cur, j1.Allocated, j1.InvoiceSerial, j1.InvoiceNo, j1.InvoiceDate, j1.UseInvRate, j1.ReceiptSerial));
        // RecType 'Y' comes back as true, and the decimal columns keep their exact values.
        Assert.Equal((7, from.AddDays(5), "N", 1.123456m, "USD", "O", 125.50m, 25.25m, true, 1.5m, 150.75m, 3),
            (j1.ReceiptNo, j1.ReceiptDate, j1.ReceiptPrt, j1.FixExRate, j1.FixExCur, j1.Status, j1.PayAmount, j1.Remain, j1.RecType, j1.InvPaidRate, j1.InvPaidAmount, j1.InstalNum));
        Assert.Equal(("Ali Kaya", "Main St 1", "34000", "Istanbul", "TR", "Kadikoy", "REF1", "paid", 2, from.AddDays(4).AddHours(10.25)),
            (j1.ClientName, j1.ClientAddress, j1.ClientZip, j1.ClientCity, j1.ClientCountry, j1.TaxOffice, j1.Reference, j1.Comment, j1.Resource, j1.PayTime));
        Assert.False(Journal("DE")[0].RecType);

        string ids = string.Join(",", Journal("").Select(j => j.RecID));
        Assert.Equal("CheckUser", Call<string>("UpdSendJournal", "UserCode", "SUP1", "UserPass", "wrong", "Records", ids));
        // One ID that cannot be read makes the whole update answer NO and mark none, as the
        // unchanged count of two shows.
        Assert.Equal("NO", Call<string>("UpdSendJournal", "UserCode", "SUP1", "UserPass", "pw", "Records", ids + ",x"));
        Assert.Equal(2, Journal("").Count);
        // Once both are marked as sent, they drop out of the journal.
        Assert.Equal("OK", Call<string>("UpdSendJournal", "UserCode", "SUP1", "UserPass", "pw", "Records", ids));
        Assert.Empty(Journal(""));
    }

    [Fact]
    public void TestTVDocQueuesTheDocumentRequest()
    {
        Db.Run("DELETE FROM DocReportTmp");
        string TestTVDoc(string pass) => Call<string>("TestTVDoc", "ResNo", "R0001", "DocType", 5, "AgencyUser", "AU1", "Agency", "AG1", "UserCode", "SUP1", "UserPass", pass);
        Assert.Equal("CheckUser", TestTVDoc("wrong"));
        Assert.Empty(Db.Rows("SELECT ResNo FROM DocReportTmp").Rows);
        // The desktop program is not on this machine: the answer is the error of its start, and
        // each call gives its connection back, so the server's sessions do not grow with the calls.
        int Sessions() => (int)Db.Column("SELECT COUNT(*) FROM pg_stat_activity WHERE datname = 'GALVOTO'")[0];
        int before = Sessions();
        for (int i = 0; i < 3; i++)
            Assert.Equal("Cannot find the specified file", TestTVDoc("pw"));
        // Allows one session more than before the calls, so three calls must not leave three
        // connections open.
        Assert.InRange(Sessions(), 0, before + 1);
        // The request row is written with Status 0 even though the program fails to start.
        Assert.Equal(new object[] { "R0001", 5, 0, "AU1", "AG1" }, Db.Rows("SELECT ResNo, DocType, Status, CrtUser, CrtAgency FROM DocReportTmp").Rows[0].ItemArray);
    }
}
