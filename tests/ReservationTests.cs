/*
 * Tests of GetRezAl and UpdSendSupp. The constructor wipes the GALVOTO tables and seeds three
 * reservations whose dates are counted from today: Beg2 is 10 days ahead and Beg1 is 30 days
 * ahead, so no date literal goes stale. GetRezAl wraps the SOAP call with defaults that each test
 * overrides one at a time. The tests check the order and fields of the returned rows, the filters,
 * the CustomRegID variants, and that UpdSendSupp removes sent reservations from later GetRezAl
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObleDor;
using Xunit;

/// <summary>GetRezAl and UpdSendSupp: the reservations to send to the calling supplier.</summary>
public class ReservationTests
{
    // R0001: two customers with a flight, a transfer and a hotel of SUP1, the hotel with three
    // extra services of which the customers share two. R0002: a cancelled reservation, starting
    // earlier, with a hotel and a flight not yet confirmed. R0003: a flight only.
    static readonly DateTime Beg1 = DateTime.Today.AddDays(30), End1 = Beg1.AddDays(7), Beg2 = DateTime.Today.AddDays(10);
    /// <summary>
    /// Formats a date as yyyy-MM-dd for the SQL literals in the seed.
    /// </summary>
    static string D(DateTime d) => d.ToString("yyyy-MM-dd");

    public ReservationTests()
    {
        Db.Supplier();
        // Builds one batch of "DELETE FROM <table>" statements from the space-separated list of
        // tables.
        Db.Run(string.Join(" ", "ResMain ResService ResCust ResCon ResServiceExt ResConExt Hotel Transfer Flight FlightDay Location Users Title UpdSendSuppLog"
            .Split(' ').Select(t => "DELETE FROM " + t)));
        // SUP1 gets Location 1 (Istanbul), which the 0970801 case below expects to see in
        // Operator. AIR has only a code and owns R0003's flight. ResCon links every service to
        // every customer of its reservation: 3 × 2 = 6 rows for R0001, 2 × 1 for R0002 and 1 × 1
        // for R0003.
        Db.Run($@"UPDATE Supplier SET Location = 1 INSERT INTO Supplier (Code) VALUES ('AIR')
            INSERT INTO Location VALUES (1, 'IST', 'Istanbul', 90), (2, 'AYT', 'Antalya', 90)
            INSERT INTO Hotel VALUES ('H1', 'Sea View') INSERT INTO Transfer VALUES ('T1', 'Airport to hotel', 'PRV', 'F')
            INSERT INTO Flight VALUES ('XQ100', 'IST', 'AYT') INSERT INTO Users VALUES ('U1', 'Ayla', 'ayla@example.com')
            INSERT INTO Title VALUES (1, 'MR'), (2, 'MRS')
            INSERT INTO FlightDay (FlightNo, FlyDate, DepAirPort, ArrAirPort) VALUES ('XQ100', '{D(Beg1)}', 'IST', 'AYT')
            INSERT INTO ResMain (ResNo, Operator, PLOperator, Office, Agency, AuthorUser, ResDate, BegDate, EndDate, RecCrtDate, DepCity, ArrCity,
                ResNote, HoneyMoonRes, Code1, ResStat, ConfStat, Complete, SaleResource, Market, PLMarket)
            VALUES ('R0001', 'OP', 'PL', 'OFF', 'AG1', 'U1', '2024-01-01', '{D(Beg1)}', '{D(End1)}', '2024-01-01', 1, 2, 'late arrival', 'Y', 'C1', 0, 1, 1, 0, '', ''),
                   ('R0002', 'OP', 'PL', 'OFF', 'AG2', 'U1', '2024-01-02', '{D(Beg2)}', '{D(End1)}', '2024-01-02', 1, 2, '', 'N', '', 2, 0, 1, 0, '', ''),
                   ('R0003', 'OP', 'PL', 'OFF', 'AG2', 'U1', '2024-01-03', '{D(Beg2)}', '{D(End1)}', '2024-01-03', 1, 2, '', 'N', '', 0, 0, 1, 0, '', '')
            INSERT INTO ResCust (ResNo, CustNo, Title, SurName, Name, BirtDay, Age, PassSerie, PassNo, Leader)
            VALUES ('R0001', 1, 1, 'Kaya', 'Ali', '1980-02-03', 44, 'U', '123', 'Y'), ('R0001', 2, 2, 'Kaya', 'Ece', '1982-04-05', 42, 'U', '456', 'N'),
                   ('R0002', 1, 1, 'Demir', 'Can', '1990-01-01', 34, 'U', '789', 'Y'), ('R0003', 1, 1, 'Ak', 'Efe', '1991-01-01', 33, 'U', '111', 'Y')
            INSERT INTO ResService (ResNo, SeqNo, ServiceType, Service, Supplier, BegDate, EndDate, Duration, Unit, Adult, Child, Room, Accom, Board,
                AllotType, FlgClass, TrfDt, TrfDep, TrfAt, TrfArr, StatSer, StatConf, NetPrice, NetCur, SalePrice, SaleCur)
            VALUES ('R0001', 1, 'FLIGHT', 'XQ100', 'SUP1', '{D(Beg1)}', '{D(Beg1)}', 1, 2, 2, 0, NULL, NULL, NULL, NULL, 'Y', NULL, NULL, NULL, NULL, 0, 1, 100, 'EUR', 150, 'EUR'),
                   ('R0001', 2, 'TRANSFER', 'T1', 'SUP1', '{D(Beg1)}', '{D(Beg1)}', 1, 1, 2, 0, NULL, NULL, NULL, NULL, NULL, 0, 'XQ100', 1, 'H1', 0, 0, 20, 'EUR', 30, 'EUR'),
                   ('R0001', 3, 'HOTEL', 'H1', 'SUP1', '{D(Beg1)}', '{D(End1)}', 7, 1, 2, 0, 'STD', 'DBL', 'AI', 'O', NULL, NULL, NULL, NULL, NULL, 0, 0, 700, 'EUR', 900, 'EUR'),
                   ('R0002', 1, 'HOTEL', 'H1', 'SUP1', '{D(Beg2)}', '{D(End1)}', 14, 1, 1, 0, 'STD', 'SGL', 'BB', 'O', NULL, NULL, NULL, NULL, NULL, 0, 0, 500, 'EUR', 600, 'EUR'),
                   ('R0002', 2, 'FLIGHT', 'XQ100', 'SUP1', '{D(Beg2)}', '{D(Beg2)}', 1, 1, 1, 0, NULL, NULL, NULL, NULL, 'C', NULL, NULL, NULL, NULL, 0, 0, 90, 'EUR', 120, 'EUR'),
                   ('R0003', 1, 'FLIGHT', 'XQ100', 'AIR', '{D(Beg2)}', '{D(Beg2)}', 1, 1, 1, 0, NULL, NULL, NULL, NULL, 'Y', NULL, NULL, NULL, NULL, 0, 0, 90, 'EUR', 120, 'EUR')
            INSERT INTO ResCon SELECT S.ResNo, S.RecID, C.CustNo FROM ResService S JOIN ResCust C ON C.ResNo = S.ResNo");
        // Three extras on R0001's hotel, priced 10, 20 and 30 EUR, in that order.
        foreach (var (code, price) in new[] { ("GALA", 10), ("SPA", 20), ("GOLF", 30) })
            Db.Run($@"INSERT INTO ResServiceExt (ResNo, ServiceID, ServiceType, ExtService, Unit, NetPrice, NetCur, StatSer, StatConf)
                SELECT ResNo, RecID, 'HOTEL', '{code}', 1, {price}, 'EUR', 0, 0 FROM ResService WHERE ResNo = 'R0001' AND ServiceType = 'HOTEL'");
        // GALA and SPA are linked to both customers, GOLF only to customer 1, so customer 2's rows
        // show two extras.
        Db.Run(@"INSERT INTO ResConExt SELECT E.ResNo, E.RecID, C.CustNo FROM ResServiceExt E JOIN ResCust C ON C.ResNo = E.ResNo
            WHERE E.ExtService <> 'GOLF' OR C.CustNo = 1");
    }

    /// <summary>
    /// The from date is in dd.MM.yyyy form; split 1 asks for the operator to be split by agency.
    /// </summary>
    static List<TTVReservationResult> GetRezAl(string webResNo = "", int resDateOpt = 0, string from = "01.01.2020", int split = 0, string pass = "pw") =>
        Soap.Call<List<TTVReservationResult>>(Soap.Service1, "GetRezAl", "Supplier", "SUP1", "UserCode", "SUP1", "UserPass", pass,
            "WebResNo", webResNo, "resDateOpt", resDateOpt, "resBegDateStr", from, "SplitToOperator", split);

    [Fact]
    public void GetRezAlGivesOneResultForEachCustomerAndService()
    {
        var list = GetRezAl();
        // R0002 comes first because of its earlier begin date. It gives 1 customer × 2 services
        // and R0001 gives 2 × 3, each customer's services in SeqNo order. R0003 is missing because
        // its flight belongs to AIR.
        Assert.Equal(new[] { "R0002", "R0002", "R0001", "R0001", "R0001", "R0001", "R0001", "R0001" }, list.Select(r => r.ResNo));
        Assert.Equal(new[] { "FLIGHT", "TRANSFER", "HOTEL", "FLIGHT", "TRANSFER", "HOTEL" }, list.Skip(2).Select(r => r.ServiceType));

        // Index 4 is customer 1's hotel (2 is the flight and 3 the transfer).
        var hotel = list[4];
        // Operator joins PLOperator and Office ("PL" + "OFF"); Night comes from Duration 7.
        Assert.Equal(("PLOFF", "Sea View", "STD", "DBL", "AI", "O", 7, 700m, "EUR"), (hotel.Operator, hotel.ServiceName, hotel.Room, hotel.Accom, hotel.Board, hotel.AllotType, hotel.Night, hotel.NetPrice, hotel.NetCur));
        // PassNr is PassSerie and PassNo joined by a space; Title is read from the Title table
        // through code 1.
        Assert.Equal(("Ali", "Kaya", "MR", 1, "U 123", new DateTime(1980, 2, 3), 44), (hotel.Name, hotel.SurName, hotel.Title, hotel.TitleCode, hotel.PassNr, hotel.BirtDay, hotel.Age));
        // ResStat 0 reads "New", ConfStat 1 "OK", StatSer 0 "New" and StatConf 0 "Request";
        // AuthorUser U1 is resolved to its Users name and mail.
        Assert.Equal(("New", "OK", "New", "Request", "Istanbul", "Antalya", "Ayla", "ayla@example.com"), (hotel.ResStat, hotel.ConfStat, hotel.ServiceStat, hotel.ServiceConf, hotel.DepCity, hotel.ArrCity, hotel.AuthorUser, hotel.AuthorMail));
        Assert.Equal((Beg1, End1, "late arrival", "C1", "Y", "AG1"), (hotel.BegDate, hotel.EndDate, hotel.ResNote, hotel.Code1, hotel.HoneyMoonRes, hotel.Agency));
        Assert.Equal(("GALA", 10m, "SPA", 20m, "GOLF", 30m), (hotel.ExtService, hotel.ExtNetPrice, hotel.ExtService2, hotel.ExtNetPrice2, hotel.ExtService3, hotel.ExtNetPrice3));
        // The second customer shares only two of the extra services.
        Assert.Equal(("GALA", "SPA", "", -1m), (list[7].ExtService, list[7].ExtService2, list[7].ExtService3, list[7].ExtNetPrice3));

        var transfer = list[3];
        // The transfer's departure XQ100 is named from the Flight row as "XQ100 (IST-AYT)", and
        // its arrival H1 by the Hotel name; TrfDt and TrfAt come back as strings.
        Assert.Equal(("Airport to hotel", "PRV", "F", "0", "XQ100", "XQ100 (IST-AYT)", "1", "H1", "Sea View"),
            (transfer.ServiceName, transfer.TrfType, transfer.TrfDirection, transfer.TrfDt, transfer.TrfDep, transfer.TrfDepName, transfer.TrfAt, transfer.TrfArr, transfer.TrfArrName));

        var flight = list[2];
        // A service with no extras gives ExtService "" and ExtServiceID -1.
        Assert.Equal(("XQ100", "IST", "AYT", "Y", "", -1), (flight.ServiceName, flight.DepAirPort, flight.ArrAirPort, flight.FlightClass, flight.ExtService, flight.ExtServiceID));
        // R0002, with ResStat 2 and ConfStat 0, is still listed, as "Cancel" and "Request".
        Assert.Equal(("Cancel", "Request", "BB"), (list[0].ResStat, list[0].ConfStat, list[0].Board));
    }

    [Fact]
    public void GetRezAlNarrowsByReservationDateAndSplitsTheOperator()
    {
        Assert.All(GetRezAl("R0002"), r => Assert.Equal("R0002", r.ResNo));
        // A date 20 days ahead lies between Beg2 and Beg1: with option 1 only R0002 is expected,
        // with option 0 only R0001.
        string middle = DateTime.Today.AddDays(20).ToString("dd.MM.yyyy");
        Assert.All(GetRezAl("", 1, middle), r => Assert.Equal("R0002", r.ResNo));
        // The same date written with slashes is expected to be accepted as well.
        Assert.All(GetRezAl("", 0, middle.Replace('.', '/')), r => Assert.Equal("R0001", r.ResNo));
        // With split 1, the agency is appended to the operator after "_".
        Assert.Equal("PLOFF_AG1", GetRezAl("R0001", split: 1)[0].Operator);
        // A wrong password gives an empty list rather than "CheckUser".
        Assert.Empty(GetRezAl(pass: "wrong"));
    }

    /// <summary>
    /// For every CustomRegID all 6 rows of R0001 are expected. The cancelled R0002 appears only for
    /// 0970801 and 0970301, and AIR's R0003 only for 0970301.
    /// </summary>
    [Theory]
    [InlineData("0970801", true, false)]
    [InlineData("0855101", false, false)]
    [InlineData("1324401", false, false)]
    [InlineData("1550601", false, false)]
    [InlineData("0969801", false, false)]
    [InlineData("0970301", true, true)]
    public void EachCustomerGetsTheReservationsOfItsBranch(string customRegId, bool cancelledWithOpenFlight, bool flightOnly)
    {
        Db.Run("UPDATE ParamSystem SET CustomRegID = '" + customRegId + "'");
        var list = GetRezAl();
        Assert.Equal(6, list.Count(r => r.ResNo == "R0001"));
        Assert.Equal(cancelledWithOpenFlight, list.Any(r => r.ResNo == "R0002"));
        Assert.Equal(flightOnly, list.Any(r => r.ResNo == "R0003"));
        // For 0970801 the operator reads as the supplier's location name joined to Operator "OP".
        if (customRegId == "0970801") Assert.Equal("Istanbul_OP", list.First(r => r.ResNo == "R0001").Operator);
    }

    [Fact]
    public void UpdSendSuppMarksTheReservationsSent()
    {
        Assert.Equal("CheckUser", Soap.Call<string>(Soap.Service1, "UpdSendSupp", "ResNo", "R0001", "UserCode", "SUP1", "UserPass", "wrong"));
        // A UserCode listing two suppliers is refused even with SUP1's password.
        Assert.Equal("CheckUser", Soap.Call<string>(Soap.Service1, "UpdSendSupp", "ResNo", "R0003", "UserCode", "SUP1,AIR", "UserPass", "pw"));
        Assert.Equal("OK", Soap.Call<string>(Soap.Service1, "UpdSendSupp", "ResNo", "R0001,R0002", "UserCode", "SUP1", "UserPass", "pw"));
        // Reservations marked as sent are no longer returned.
        Assert.Empty(GetRezAl());
        // The five SUP1 services get 'S' and a send date; AIR's flight, picked by the OR, stays
        // NULL.
        Assert.Equal(new object[] { "S", "S", "S", "S", "S", DBNull.Value }, Db.Column("SELECT SendSupplier FROM ResService WHERE SendSupplierDate IS NOT NULL OR Supplier = 'AIR' ORDER BY ResNo, SeqNo"));
        Assert.Equal(new object[] { "S", "S", DBNull.Value }, Db.Column("SELECT SendInComing FROM ResMain ORDER BY ResNo"));
    }

    [Fact]
    public void UpdSendSuppLogsTheAccountFor0970801()
    {
        Db.Run("UPDATE ParamSystem SET CustomRegID = '0970801'");
        // For 0970801 the ResNo text carries "server,db,user,ip|||" before the list; the four
        // parts and the remaining list are logged, and the reservations are still marked.
        Assert.Equal("OK", Soap.Call<string>(Soap.Service1, "UpdSendSupp", "ResNo", "srv,db,user,10.0.0.1|||R0001,R0002", "UserCode", "SUP1", "UserPass", "pw"));
        Assert.Equal(new object[] { "srv", "db", "user", "10.0.0.1", "R0001,R0002" }, Db.Rows("SELECT ServerName, DataBaseName, UserName, IpAddr, ResNo FROM UpdSendSuppLog").Rows[0].ItemArray);
        Assert.Equal(new object[] { "S", "S", DBNull.Value }, Db.Column("SELECT SendInComing FROM ResMain ORDER BY ResNo"));
    }
}
