/*
 * Drives each send method of Service1 and TVWebService through Soap.Call, with two items in every
 * list, and then checks the answer string, the rows left in the tables and the mails caught by an
 * Smtp listener. For each method there are item factories and a send wrapper. The factories fill
 * every field and use -1 in many of them, which most methods store as NULL. The wrapper takes the
 * password and a bad flag, and the flag spoils only the second item. Methods ties each wrapper to
 * its table, to a filter that matches one stored row, and to its mail subject, so the three
 * theories run the same checks for all fourteen methods. The facts after them check field mapping,
 * sends in parts, part numbers and where mail is routed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ObleDor;
using Xunit;

/// <summary>The send jobs of Service1 and TVWebService: what a partner sends lands in the
/// tables, and the admins are mailed.</summary>
public class SendTests
{
    /// <summary>
    /// Beg and End bound the contract and stay period, and Sell, which is earlier than both, fills
    /// the sale-start, revise and record dates; the mails print Beg and End in day.month.year form.
    /// </summary>
    static readonly DateTime Beg = new DateTime(2025, 5, 1), End = new DateTime(2025, 10, 31), Sell = new DateTime(2025, 1, 15);
    /// <summary>
    /// Every table that a send method or a code mapping can write; the constructor empties all of
    /// them, so no test sees rows left by another.
    /// </summary>
    const string Tables = "SeldarioHotContHeader SeldarioHotCont SeldarioHotContChd SeldarioHotRelease SeldarioHotAllot SeldarioHotSPO " +
        "SeldarioHotContAccomPax SeldarioHotStopSale SeldarioHotOtherSPO SeldarioHotExtSrv SeldarioHotRest SeldarioHotAllotExt " +
        "SeldarioHotFac SeldarioHotRoomFac StopSale piHotel piRoom piBoard";

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every one: a single batch of
    /// DELETE statements joined by spaces, then Db.Supplier(), after which the SUP1 / pw login used
    /// by the sends is accepted.
    /// </summary>
    public SendTests()
    {
        Db.Run(string.Join(" ", Tables.Split(' ').Select(t => "DELETE FROM " + t)));
        Db.Supplier();
    }

    /// <summary>
    /// Wraps the items in a List&lt;T&gt; for the list parameters of the SOAP calls.
    /// </summary>
    static List<T> L<T>(params T[] items) => new List<T>(items);
    static DataTable Rows(string sql) => Db.Rows(sql);

    // A date left out goes as DateTime.MinValue, which SQL Server's datetime refuses.
    static DateTime Date(bool bad, DateTime date) => bad ? default(DateTime) : date;

    /// <summary>
    /// The header of a price send has only valid dates, so in a bad batch the error always comes
    /// from a later item.
    /// </summary>
    static SeldarioBaslik Header() => new SeldarioBaslik { SupplierName = "Sun & Sea", Hotel = "H1", HotelName = "Sea View", Operator = "OP",
        Season = "S25", BegDate = Beg, EndDate = End, ResBegDate = Sell, ResEndDate = End, Currency = "EUR", PriceOpt = 1, WeekendDays = "67" };
    /// <summary>
    /// Adult -1 and the other -1 fields are stored as NULL, as
    /// SeldarioFiyatGonderStoresEveryListUnderTheHeader checks; with bad set, only BegDate is
    /// spoiled.
    /// </summary>
    static SeldarioOdaFiy Room(string room, double adult, bool bad = false) => new SeldarioOdaFiy { Accom = "DBL", Room = room, RoomName = room + " room",
        Board = "AI", BegDate = Date(bad, Beg), EndDate = End, ReviseDate = Sell, Adult = adult, ExtBed = -1, SalePer = -1, BoardPrice = 5,
        WeekendPrice = -1, WeekendPriceEBed = -1, Pax = 2 };
    /// <summary>
    /// EndDate stays DateTime.MinValue even in a good batch, yet it comes back as NULL and the send
    /// still answers OK; age2 sets the upper age of the first child band, so 6 and 12 give two
    /// distinct items.
    /// </summary>
    static SeldarioCocFiy Child(int age2) => new SeldarioCocFiy { Period = "P1", BegDate = Beg, EndDate = default(DateTime), ReviseDate = Sell,
        Adl = 2, C1Age1 = 2, C1Age2 = age2, C1Per = -1, C1Price = 10, C2Age1 = -1, C2Age2 = -1, C2Per = 50, C2Price = -1 };

    /// <summary>
    /// Sends two items of every list under one header. With ParcaliGonderim 'Y' and an empty
    /// RecordID, the answer is the new header's RecID and no details are stored; a second call that
    /// carries that RecID stores them under it. The second Opsiyon has no Room and a Day of -1, and
    /// it is stored with Room '' and a NULL Day.
    /// </summary>
    static string SeldarioFiyatGonder(string pass, bool bad, string parts = "N", string recordId = "") =>
        Soap.Call<string>(Soap.Service1, "SeldarioFiyatGonder", "SeldarioBaslikParam", L(Header()),
            "OdaFiyParam", L(Room("STD", 50.5), Room("SUP", -1, bad)), "CocFiyParam", L(Child(6), Child(12)),
            "OpsParam", L(new Opsiyon { Accom = "DBL", Room = "STD", Day = 7, BegDate = Beg, EndDate = End }, new Opsiyon { Day = -1, BegDate = Beg, EndDate = End }),
            "KonParam", L(new Kontenjan { Room = "STD", Allot = 5 }, new Kontenjan { Room = "SUP", Allot = -1 }),
            "AksParam", L(Offer(40), Offer(-1)),
            "OtelOdaDtyParam", L(new OtelOdaDty { Hotel = "H1", Room = "STD", Adl = 2, Chd = 1 }, new OtelOdaDty { Hotel = "H1", Room = "SUP", Adl = 3 }),
            "UserCode", "SUP1", "UserPass", pass, "ParcaliGonderim", parts, "RecordID", recordId, "MailGonder", "Y");

    /// <summary>
    /// Price -1 is stored as NULL while XStay 7 is kept, so Offer(40) and Offer(-1) leave two SPO
    /// rows that can be told apart.
    /// </summary>
    static Aksiyon Offer(double price) => new Aksiyon { SpoNo = 7, SellBegDate = Sell, SellEndDate = Beg, ResBegDate = Beg, ResEndDate = End,
        RecDate = Sell, Price = price, XStay = 7, YPay = 6, ExtBedPrice = -1, BoardPrice = -1, PriceOpt = -1, DaySpoType = -1, EBSellPer = -1,
        EBSellPrice = -1, SellPer = -1, DaySpoRatio = -1, Day1 = -1, Day2 = -1 };

    /// <summary>
    /// Unlike the other price sends, both rooms carry a real Adult price; the second room gets
    /// SalePer -2 so that a test can tell -1, which is stored as NULL, from any other negative,
    /// which is kept as it is.
    /// </summary>
    static string AksFiyatGonder(string pass, bool bad)
    {
        var second = Room("SUP", 60, bad);
        second.SalePer = -2;
        return Soap.Call<string>(Soap.Service1, "AksFiyatGonder", "SeldarioBaslikParam", L(Header()), "OdaFiyParam", L(Room("STD", 50.5), second),
            "CocFiyParam", L(Child(6), Child(12)), "OtelOdaDtyParam", L(new OtelOdaDty { Hotel = "H1", Room = "STD", Adl = 2 }, new OtelOdaDty { Hotel = "H1", Room = "SUP", Adl = 1 }),
            "UserCode", "SUP1", "UserPass", pass);
    }

    /// <summary>
    /// PH1, PSTD, PSUP and PAI are partner codes. While the pi tables are empty they have no
    /// mapping, so StopSaleSend keeps both items in SeldarioHotStopSale, where GarChk becomes
    /// AllotTypeChk; mapped items go to StopSale instead.
    /// </summary>
    static StopSaleList Stop(string room, string garChk, bool bad = false) => new StopSaleList { Hotel = "PH1", HotelName = "Sea View", Turop = "OP",
        Room = room, RoomName = room + " room", Accom = "", Board = "PAI", BoardName = "All inclusive", BegDate = Date(bad, Beg), EndDate = End,
        PubDate = Sell, Remark = "closed", GarChk = garChk, SupplierName = "Sun & Sea", AppType = "1" };

    static string StopSaleSend(string pass, bool bad) =>
        Soap.Call<string>(Soap.Service1, "StopSaleSend", "StopSaleParam", L(Stop("PSTD", "N"), Stop("PSUP", "Y", bad)), "UserCode", "SUP1", "UserPass", pass);

    /// <summary>
    /// EBSellPer 10 is the only percentage set, and the Methods filter pairs it with XStay -1,
    /// which is stored as NULL.
    /// </summary>
    static OtherSpoList OtherSpo(double price, bool bad = false) => new OtherSpoList { SeldarioHotel = "H1", SeldarioHotelName = "Sea View",
        SpoNo = 3, SpoType = "EB", SellBegDate = Sell, SellEndDate = Beg, ResBegDate = Date(bad, Beg), ResEndDate = End, RecDate = Sell, Price = price,
        XStay = -1, YPay = -1, ExtBedPrice = -1, BoardPrice = -1, PriceOpt = -1, DaySpoType = -1, EBSellPer = 10, EBSellPrice = -1, SellPer = -1,
        DaySpoRatio = -1, Day1 = -1, Day2 = -1, EBSellChdPRice = -1, SupplierName = "Sun & Sea" };

    static string OtherSpoSend(string pass, bool bad) =>
        Soap.Call<string>(Soap.Service1, "OtherSpoSend", "OtherSpoParam", L(OtherSpo(30), OtherSpo(-1, bad)), "UserCode", "SUP1", "UserPass", pass);

    /// <summary>
    /// The child age band from 2 to 12 is kept, while ChdPrice -1 becomes NULL.
    /// </summary>
    static ExtSrvList Extra(double price, bool bad = false) => new ExtSrvList { ExtSrv = "GALA", ExtSrvName = "Gala dinner", SellBegDate = Sell,
        SellEndDate = Beg, BegDate = Date(bad, Beg), EndDate = End, MinStay = -1, SeldarioHotel = "H1", SeldarioHotelName = "Sea View", Cur = "EUR",
        AdlPrice = price, ChdAge1 = 2, ChdAge2 = 12, ChdPrice = -1, InfAge1 = -1, InfAge2 = -1, InfPrice = -1, SupplierName = "Sun & Sea" };

    static string ExtSrvSend(string pass, bool bad) =>
        Soap.Call<string>(Soap.Service1, "ExtSrvSend", "ExtSrvParam", L(Extra(25), Extra(-1, bad)), "UserCode", "SUP1", "UserPass", pass);

    /// <summary>
    /// Here -1 is stored as it is: the Methods filter for HotelMinStaySend looks for MinStay = -1.
    /// </summary>
    static HotelMinStayList MinStay(int nights, bool bad = false) => new HotelMinStayList { SeldarioHotel = "H1", SeldarioHotelName = "Sea View",
        SeldarioRoom = "STD", BegDate = Date(bad, Beg), EndDate = End, MinStay = nights };

    static string HotelMinStaySend(string pass, bool bad) =>
        Soap.Call<string>(Soap.Service1, "HotelMinStaySend", "HotelMinStayParam", L(MinStay(3), MinStay(-1, bad)), "UserCode", "SUP1", "UserPass", pass);

    /// <summary>
    /// AllotCount -1 is stored as NULL, which lets the filter pick the item sent with a count of 5.
    /// </summary>
    static AllotmentList Allotment(int count, bool bad = false) => new AllotmentList { SeldarioHotel = "H1", SeldarioHotelName = "Sea View",
        SeldarioRoom = "STD", SeldarioRoomName = "Standard", SeldarioAccom = "DBL", SeldarioAccomName = "Double", Period = "P1",
        PerBegDate = Date(bad, Beg), PerEndDate = End, AllotCount = count, SupplierName = "Sun & Sea", ContType = "G" };

    static string AllotmentSend(string pass, bool bad) =>
        Soap.Call<string>(Soap.Service1, "AllotmentSend", "AllotmentParam", L(Allotment(5), Allotment(-1, bad)), "UserCode", "SUP1", "UserPass", pass);

    // Facilities have no dates: a name longer than the column is the bad item.
    static string FacilityName(bool bad) => bad ? new string('x', 300) : "Pool";

    /// <summary>
    /// Both items belong to hotel H1, and the bad flag lengthens only the second name, so the batch
    /// test passes only if the Spa row vanishes too. Each call stores its items under one PartNr,
    /// one higher than the call before, as HotelFacilitiesGoUnderTheNextPartNr shows.
    /// </summary>
    static string HotelFacilitySend(string pass, bool bad) => Soap.Call<string>(Soap.Service1, "HotelFacilitySend", "HotelFacilityParam",
        L(new HotelFacilityList { SeldarioHotel = "H1", SeldarioHotelName = "Sea View", FacNo = 1, FacName = "Spa", SupplierName = "Sun & Sea" },
          new HotelFacilityList { SeldarioHotel = "H1", SeldarioHotelName = "Sea View", FacNo = 2, FacName = FacilityName(bad), SupplierName = "Sun & Sea" }),
        "UserCode", "SUP1", "UserPass", pass);

    /// <summary>
    /// Room facilities take the same shape but are numbered on their own, so earlier hotel facility
    /// sends do not raise their PartNr.
    /// </summary>
    static string HotelRoomFacilitySend(string pass, bool bad) => Soap.Call<string>(Soap.Service1, "HotelRoomFacilitySend", "HotelRoomFacilityParam",
        L(new HotelRoomFacilityList { SeldarioHotel = "H1", SeldarioHotelName = "Sea View", SeldarioRoom = "STD", FacNo = 1, FacName = "TV" },
          new HotelRoomFacilityList { SeldarioHotel = "H1", SeldarioHotelName = "Sea View", SeldarioRoom = "SUP", FacNo = 2, FacName = FacilityName(bad) }),
        "UserCode", "SUP1", "UserPass", pass);

    /// <summary>
    /// TVWebService has its own types with Begin and Percent names; their values mirror the
    /// Service1 ones, and they land in the same Seldario tables.
    /// </summary>
    static Header TvHeader() => new Header { SupplierName = "Sun & Sea", Hotel = "H1", HotelName = "Sea View", BeginDate = Beg, EndDate = End,
        ResBeginDate = Sell, ResEndDate = End, Currency = "EUR" };
    /// <summary>
    /// AdultPrice -1 and the other -1 prices become NULL; SendHotelSpo passes 60 for SUP, so its
    /// filter picks STD by Adult 50 and a NULL SalePer.
    /// </summary>
    static RoomPrice TvRoom(string room, double adult, bool bad = false) => new RoomPrice { Accom = "DBL", Room = room, RoomName = room + " room",
        BeginDate = Date(bad, Beg), EndDate = End, ReviseDate = Sell, AdultPrice = adult, ExtBedPrice = -1, BoardPrice = -1, WeekendPrice = -1,
        SalePercent = -1 };
    /// <summary>
    /// Only the first child band is filled; every -1 in the other three bands is left out.
    /// </summary>
    static ChildPrice TvChild(int age2) => new ChildPrice { BeginDate = Beg, EndDate = End, ReviseDate = Sell, Chd1Age1 = 2, Chd1Age2 = age2,
        Chd1Percent = -1, Chd1Price = 9, Chd2Age1 = -1, Chd2Age2 = -1, Chd2Percent = -1, Chd2Price = -1, Chd3Age1 = -1, Chd3Age2 = -1,
        Chd3Percent = -1, Chd3Price = -1, Chd4Age1 = -1, Chd4Age2 = -1, Chd4Percent = -1, Chd4Price = -1 };

    /// <summary>
    /// Writes SeldarioHotCont as SeldarioFiyatGonder does; its filter matches the SUP room, whose
    /// Adult -1 and ExtBed -1 both come back NULL.
    /// </summary>
    static string SendContractPrice(string pass, bool bad) => Soap.Call<string>(Soap.TVWebService, "SendContractPrice",
        "HeaderParams", L(TvHeader()), "RoomPriceParams", L(TvRoom("STD", 50), TvRoom("SUP", -1, bad)), "ChildPriceParams", L(TvChild(6), TvChild(12)),
        "ReleaseParams", L(new Release { Room = "STD", Day = 7, BeginDate = Beg, EndDate = End }, new Release { Room = "SUP", Day = -1, BeginDate = Beg, EndDate = End }),
        "UserCode", "SUP1", "UserPass", pass);

    static string SendHotelSpo(string pass, bool bad) => Soap.Call<string>(Soap.TVWebService, "SendHotelSpo",
        "HeaderParams", L(TvHeader()), "RoomPriceParams", L(TvRoom("STD", 50), TvRoom("SUP", 60, bad)), "ChildPriceParams", L(TvChild(6), TvChild(12)),
        "UserCode", "SUP1", "UserPass", pass);

    /// <summary>
    /// AdultPrice is stored in the Price column, and -1 turns into NULL, so the filter Price = 30
    /// matches only the first item.
    /// </summary>
    static OtherSpo TvOtherSpo(double price, bool bad = false) => new OtherSpo { Hotel = "H1", HotelName = "Sea View", SpoNo = 3, SellBeginDate = Sell,
        SellEndDate = Beg, ResBeginDate = Date(bad, Beg), ResEndDate = End, RecDate = Sell, AdultPrice = price, XStay = -1, YPay = -1, ExtBedPrice = -1,
        BoardPrice = -1, PriceOpt = -1, DaySpoType = -1, EBPercent = -1, EBPrice = -1, SellPercent = -1, DaySpoRatio = -1, Day1 = -1, Day2 = -1,
        SupplierName = "Sun & Sea" };

    static string SendOtherSpo(string pass, bool bad) => Soap.Call<string>(Soap.TVWebService, "SendOtherSpo",
        "OtherSpoParams", L(TvOtherSpo(30), TvOtherSpo(-1, bad)), "UserCode", "SUP1", "UserPass", pass);

    /// <summary>
    /// ValidGuarantyContract 'Y' ends up as AllotTypeChk 'Y', and these items carry no publish
    /// date, so PubDate stays NULL.
    /// </summary>
    static StopSale TvStop(string room, bool bad = false) => new StopSale { Hotel = "H1", HotelName = "Sea View", Room = room, RoomName = room + " room",
        BeginDate = Date(bad, Beg), EndDate = End, Remark = "closed", ValidGuarantyContract = "Y", SupplierName = "Sun & Sea" };

    static string SendStopSale(string pass, bool bad) => Soap.Call<string>(Soap.TVWebService, "SendStopSale",
        "UserCode", "SUP1", "UserPass", pass, "StopSaleParams", L(TvStop("STD"), TvStop("SUP", bad)));

    /// <summary>
    /// MinStay 2 is kept, and the filter uses it together with the price of 25.
    /// </summary>
    static ExtraService TvExtra(double price, bool bad = false) => new ExtraService { ExtSrvCode = "GALA", ExtSrvName = "Gala dinner", SellBeginDate = Sell,
        SellEndDate = Beg, BeginDate = Date(bad, Beg), EndDate = End, MinStay = 2, Hotel = "H1", HotelName = "Sea View", Currency = "EUR",
        AdultPrice = price, ChdAge1 = -1, ChdAge2 = -1, ChdPrice = -1, InfAge1 = -1, InfAge2 = -1, InfPrice = -1, SupplierName = "Sun & Sea" };

    static string SendExtraService(string pass, bool bad) => Soap.Call<string>(Soap.TVWebService, "SendExtraService",
        "ExtSrvParams", L(TvExtra(25), TvExtra(-1, bad)), "UserCode", "SUP1", "UserPass", pass);

    // Each send method, the table it writes, a row that two items leave there, and its mail's subject.
    static readonly Dictionary<string, (Func<string, bool, string> Send, string Table, string Row, string Subject)> Methods =
        new Dictionary<string, (Func<string, bool, string>, string, string, string)>
    {
        // SeldarioFiyatGonder needs a lambda because its extra optional parameters keep its method
        // group from converting to Func<string, bool, string>. Each Row filter matches exactly one
        // of the two good items; for this entry that is STD at 50.5, not SUP with a NULL Adult.
        ["SeldarioFiyatGonder"] = ((string p, bool b) => SeldarioFiyatGonder(p, b), "SeldarioHotCont", "Room = 'STD' AND Adult = 50.5 AND ExtBed IS NULL", "New Hotel Contract for Sea View"),
        ["AksFiyatGonder"] = (AksFiyatGonder, "SeldarioHotCont", "Room = 'SUP' AND Adult = 60 AND SalePer = -2", "New Hotel SPO for Sea View"),
        ["StopSaleSend"] = (StopSaleSend, "SeldarioHotStopSale", "SeldarioRoom = 'PSTD' AND AllotTypeChk = 'N' AND Remark = 'closed'", "New Stop Sale for Sea View"),
        ["OtherSpoSend"] = (OtherSpoSend, "SeldarioHotOtherSPO", "Price = 30 AND EBSellPer = 10 AND XStay IS NULL", "New Hotel SPO for Sea View"),
        ["ExtSrvSend"] = (ExtSrvSend, "SeldarioHotExtSrv", "AdlPrice = 25 AND ChdAge2 = 12 AND ChdPrice IS NULL", "New Hotel Extra Service for Sea View"),
        ["HotelMinStaySend"] = (HotelMinStaySend, "SeldarioHotRest", "MinStay = -1 AND SeldarioRoom = 'STD'", "New Hotel Min Stay for Sea View"),
        // The code stores the room under SeldarioAccom and the accommodation under SeldarioRoom.
        ["AllotmentSend"] = (AllotmentSend, "SeldarioHotAllotExt", "SeldarioAccom = 'STD' AND SeldarioRoom = 'DBL' AND AllotCount IS NULL", "New Hotel Allotment for Sea View"),
        ["HotelFacilitySend"] = (HotelFacilitySend, "SeldarioHotFac", "FacName = 'Spa' AND PartNr = 1", "New Hotel Facility for Sea View"),
        ["HotelRoomFacilitySend"] = (HotelRoomFacilitySend, "SeldarioHotRoomFac", "SeldarioRoom = 'STD' AND FacName = 'TV'", "New Hotel Room Facility for Sea View"),
        ["SendContractPrice"] = (SendContractPrice, "SeldarioHotCont", "Room = 'SUP' AND Adult IS NULL AND ExtBed IS NULL", "New Hotel Contract for Sea View"),
        ["SendHotelSpo"] = (SendHotelSpo, "SeldarioHotCont", "Room = 'STD' AND Adult = 50 AND SalePer IS NULL", "New Hotel SPO for Sea View"),
        ["SendOtherSpo"] = (SendOtherSpo, "SeldarioHotOtherSPO", "Price = 30 AND XStay IS NULL", "New Hotel SPO for Sea View"),
        ["SendStopSale"] = (SendStopSale, "SeldarioHotStopSale", "SeldarioRoom = 'SUP' AND AllotTypeChk = 'Y' AND PubDate IS NULL", "New Stop Sale for Sea View"),
        ["SendExtraService"] = (SendExtraService, "SeldarioHotExtSrv", "AdlPrice = 25 AND MinStay = 2", "New Hotel Extra Service for Sea View"),
    };

    /// <summary>
    /// Yields one object[] per key, so each theory below runs once for every entry of Methods.
    /// </summary>
    public static IEnumerable<object[]> MethodNames => Methods.Keys.Select(k => new object[] { k });

    [Theory, MemberData(nameof(MethodNames))]
    public void EachMethodStoresItsRowsAndMailsTheAdmins(string method)
    {
        // Created before the send so that ParamSystem already points at its port when the service
        // mails.
        var smtp = new Smtp();
        Assert.Equal("OK", Methods[method].Send("pw", false));
        // Two good items leave two rows, and the Row filter has to match exactly one of them,
        // which shows the fields were mapped item by item.
        Assert.Equal(2, Rows("SELECT * FROM " + Methods[method].Table).Rows.Count);
        Assert.Single(Rows("SELECT * FROM " + Methods[method].Table + " WHERE " + Methods[method].Row).Rows);
        // Detail rows carry the identity of their header.
        Assert.Empty(Rows("SELECT * FROM SeldarioHotCont WHERE MasRecID NOT IN (SELECT RecID FROM SeldarioHotContHeader)").Rows);
        // A stop sale is mailed for each item, the others once for the batch.
        var mails = smtp.Messages.Where(m => m.Contains("Subject: " + Methods[method].Subject)).ToList();
        // Only the two stop sale methods write SeldarioHotStopSale, so they expect two mails with
        // the subject and every other method expects one.
        Assert.Equal(Methods[method].Table == "SeldarioHotStopSale" ? 2 : 1, mails.Count);
        string mail = mails[0];
        // StopSaleSend tells those who import stop sales; the others the system admins.
        Assert.Contains(method == "StopSaleSend" ? "To: import@example.com" : "To: admin1@example.com, admin2@example.com", mail);
        // The hotel name is set in bold in the HTML body.
        Assert.Contains("<b>Sea View</b>", mail);
        // Facility items carry no dates, so only the other methods print the Beg - End range.
        if (!method.Contains("Facility")) Assert.Contains("01.05.2025 - 31.10.2025", mail);
    }

    [Theory, MemberData(nameof(MethodNames))]
    public void AWrongPasswordWritesNothing(string method)
    {
        // A refused password is answered with 'CheckUser', and no row reaches the method's table.
        Assert.Equal("CheckUser", Methods[method].Send("wrong", false));
        Assert.Empty(Rows("SELECT * FROM " + Methods[method].Table).Rows);
    }

    [Theory, MemberData(nameof(MethodNames))]
    public void OneBadItemLeavesNoneOfTheBatch(string method)
    {
        // The second item carries a MinValue date or a 300-character name, so the answer holds the
        // database's error text.
        string answer = Methods[method].Send("pw", true);
        Assert.True(answer.Contains("SqlDateTime overflow") || answer.Contains("too long"), answer);
        // The good first item is gone as well, and so is any header, so a batch is written in full
        // or not at all.
        Assert.Empty(Rows("SELECT * FROM " + Methods[method].Table).Rows);
        Assert.Empty(Rows("SELECT * FROM SeldarioHotContHeader").Rows);
    }

    [Fact]
    public void SeldarioFiyatGonderStoresEveryListUnderTheHeader()
    {
        var smtp = new Smtp();
        Assert.Equal("OK", SeldarioFiyatGonder("pw", false));
        // Completed is 0 after a send in one part, and WeekendDays '67' shows that the header's
        // own field came through.
        int id = (int)Rows("SELECT RecID FROM SeldarioHotContHeader WHERE HotelName = 'Sea View' AND Completed = 0 AND WeekendDays = '67'").Rows[0][0];
        // Each of the six detail tables gets both of its items under that RecID: Opsiyon goes to
        // SeldarioHotRelease, Kontenjan to SeldarioHotAllot, Aksiyon to SeldarioHotSPO and
        // OtelOdaDty to SeldarioHotContAccomPax.
        foreach (var table in new[] { "SeldarioHotCont", "SeldarioHotContChd", "SeldarioHotRelease", "SeldarioHotAllot", "SeldarioHotSPO", "SeldarioHotContAccomPax" })
            Assert.Equal(2, Rows("SELECT * FROM " + table + " WHERE MasRecID = " + id).Rows.Count);
        var rooms = Rows("SELECT Room, Adult, ExtBed, BoardPrice FROM SeldarioHotCont ORDER BY Room");
        // ORDER BY Room puts STD first: Adult 50.5 is kept, ExtBed -1 is NULL and BoardPrice 5
        // comes back as a double.
        Assert.Equal(new object[] { "STD", 50.5, DBNull.Value, 5.0 }, rooms.Rows[0].ItemArray);
        Assert.Equal(DBNull.Value, rooms.Rows[1]["Adult"]);
        var children = Rows("SELECT BegDate, EndDate, C1Per, C1Price, C2Per FROM SeldarioHotContChd");
        // The child's MinValue EndDate and C1Per -1 both come back NULL, while C2Per 50 stays an
        // integer.
        Assert.Equal(new object[] { Beg, DBNull.Value, DBNull.Value, 10.0, 50 }, children.Rows[0].ItemArray);
        Assert.Equal(DBNull.Value, Rows("SELECT Day FROM SeldarioHotRelease WHERE Room = ''").Rows[0][0]);
        Assert.Equal(DBNull.Value, Rows("SELECT Allot FROM SeldarioHotAllot WHERE Room = 'SUP'").Rows[0][0]);
        Assert.Single(Rows("SELECT * FROM SeldarioHotSPO WHERE Price IS NULL AND XStay = 7").Rows);
        Assert.Contains("01.05.2025 - 31.10.2025", smtp.Messages.Single());
        // The supplier name is HTML-encoded in the mail body, with & written as &amp;.
        Assert.Contains("Sun &amp; Sea", smtp.Messages.Single());
    }

    [Fact]
    public void SeldarioFiyatGonderInPartsSendsTheHeaderFirst()
    {
        // With parts on and no RecordID, the answer is the header's RecID rather than OK.
        string id = SeldarioFiyatGonder("pw", false, "Y");
        Assert.Equal(id, Rows("SELECT RecID FROM SeldarioHotContHeader").Rows[0][0].ToString());
        Assert.Empty(Rows("SELECT * FROM SeldarioHotCont").Rows);
        // Passing that RecID back adds the details to the same header instead of creating a new
        // one.
        Assert.Equal("OK", SeldarioFiyatGonder("pw", false, "Y", id));
        Assert.Single(Rows("SELECT * FROM SeldarioHotContHeader").Rows);
        Assert.Equal(2, Rows("SELECT * FROM SeldarioHotCont WHERE MasRecID = " + id).Rows.Count);
    }

    [Fact]
    public void AksFiyatGonderLeavesOnlyASalePerOfMinusOneEmpty()
    {
        Assert.Equal("OK", AksFiyatGonder("pw", false));
        var rows = Rows("SELECT SalePer FROM SeldarioHotCont ORDER BY Room");
        // ORDER BY Room gives STD first, with SalePer -1 stored as NULL, then SUP with -2 kept.
        Assert.Equal(new object[] { DBNull.Value, -2.0 }, rows.Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
    }

    [Theory]
    [InlineData("0970801", null)]
    [InlineData("1324401", 0)]
    public void StopSaleSendMapsTheCodesOfItsOwnCustomers(string customRegId, int? validOnlyHotel)
    {
        // Redoes the supplier setup with this CustomRegID; under both codes mapped stop sales land
        // in StopSale.
        Db.Supplier(customRegId);
        var smtp = new Smtp();
        // Maps hotel PH1 to H1, room PSTD to STD with an empty accommodation, and board PAI to AI;
        // PSUP is left unmapped.
        Db.Run("INSERT INTO piHotel VALUES ('PH1', 'H1') INSERT INTO piRoom VALUES ('', 'PSTD', '', 'STD') INSERT INTO piBoard VALUES ('PAI', 'AI')");
        Assert.Equal("OK", Soap.Call<string>(Soap.Service1, "StopSaleSend", "StopSaleParam", L(Stop("PSTD", "N"), Stop("PSTD", "Y"), Stop("PSUP", "N")),
            "UserCode", "SUP1", "UserPass", "pw"));
        var stops = Rows("SELECT Hotel, Room, Board, AllotType, ValidOnlyHotel, Explanation, BegDate FROM StopSale ORDER BY AllotType");
        // Of the two PSTD items, one gets AllotType 2 and the other none. ValidOnlyHotel is NULL
        // for 0970801 and 0 for 1324401, and Remark is stored as Explanation.
        Assert.Equal(new object[] { "H1", "STD", "AI", 2, (object)validOnlyHotel ?? DBNull.Value, "closed", Beg }, stops.Rows[0].ItemArray);
        Assert.Equal(DBNull.Value, stops.Rows[1]["AllotType"]);
        // PSUP has no mapping: that item is queued for a manual import instead, and only the
        // fixed outside server is told, which this machine cannot reach.
        Assert.Equal("PSUP", Rows("SELECT SeldarioRoom FROM SeldarioHotStopSale").Rows.Cast<DataRow>().Single()[0]);
        Assert.Empty(smtp.Messages);
    }

    [Fact]
    public void HotelFacilitiesGoUnderTheNextPartNr()
    {
        // Two hotel facility sends give PartNr 1 twice and then 2 twice, while the room facility
        // table starts its own numbering at 1.
        Assert.Equal("OK", HotelFacilitySend("pw", false));
        Assert.Equal("OK", HotelFacilitySend("pw", false));
        Assert.Equal("OK", HotelRoomFacilitySend("pw", false));
        Assert.Equal(new object[] { 1, 1, 2, 2 }, Db.Column("SELECT PartNr FROM SeldarioHotFac ORDER BY PartNr"));
        Assert.Equal(new object[] { 1, 1 }, Db.Column("SELECT PartNr FROM SeldarioHotRoomFac"));
    }

    [Fact]
    public void TheMailGoesToTheSuppliersEmail2For0855101AndNowhereFor0970801()
    {
        // With CustomRegID 0855101 the mail goes to the supplier's own address instead of the
        // admins.
        Db.Supplier("0855101");
        var smtp = new Smtp();
        Assert.Equal("OK", OtherSpoSend("pw", false));
        Assert.Contains("To: sup1@example.com", smtp.Messages.Single());
        // After the switch to 0970801, ExtSrvSend still answers OK but adds no message.
        Db.Run("UPDATE ParamSystem SET CustomRegID = '0970801'");
        Assert.Equal("OK", ExtSrvSend("pw", false));
        Assert.Single(smtp.Messages);
    }

    [Fact]
    public void AFailedMailKeepsTheRows()
    {
        // No Smtp listener is started on SMTPPort 9, so the mail cannot be sent; the answer is
        // still OK and both rows stay.
        Db.Run("UPDATE ParamSystem SET SMTPServer = '127.0.0.1', SMTPPort = 9, SMTPAccount = 'robot@example.com', SMTPPass = 'secret', SystemAdminMails = 'admin1@example.com'");
        Assert.Equal("OK", AllotmentSend("pw", false));
        Assert.Equal(2, Rows("SELECT * FROM SeldarioHotAllotExt").Rows.Count);
    }
}
