-- GALVOTO: the tables and columns that the SQL of the web services names, typed as the code
-- reads them, with the objects that the code calls.
CREATE TABLE ParamSystem (Market nvarchar(10), CustomRegID nvarchar(10), SystemAdminMails nvarchar(max),
    SejourImportNotificationMails nvarchar(max), SMTPServer nvarchar(100), SMTPPort int, SMTPAccount nvarchar(100),
    SMTPPass nvarchar(100), SMTPauth nvarchar(10))
CREATE TABLE ParamReser (Market nvarchar(10), AgencyMailResChg nvarchar(1))
CREATE TABLE Supplier (Code nvarchar(10) PRIMARY KEY, ConPas nvarchar(50), AllowSendRes nvarchar(1), SendType nvarchar(1),
    HandlingSupplier nvarchar(10), email2 nvarchar(200), SendOptDate int, Location int)
CREATE TABLE Agency (Code nvarchar(10) PRIMARY KEY, EMail1 nvarchar(200), Mainoffice nvarchar(10), AgencyType int)
CREATE TABLE AgencyUser (Agency nvarchar(10), Code nvarchar(10), EMail nvarchar(200), Status nvarchar(1))
CREATE TABLE Users (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100), Email nvarchar(200))
CREATE TABLE Location (RecID int PRIMARY KEY, Code nvarchar(10), Name nvarchar(100), Country int)
CREATE TABLE Nationality (Code2 nvarchar(2), Code3 nvarchar(3))
CREATE TABLE Title (TitleNo int PRIMARY KEY, Code nvarchar(10))
CREATE TABLE Hotel (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100))
CREATE TABLE HTheme (RecID int PRIMARY KEY, Name nvarchar(100))
CREATE TABLE HotelTheme (Hotel nvarchar(10), ThemeID int, Market nvarchar(10), GenChk1 int)
CREATE TABLE Room (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100))
CREATE TABLE RoomAccom (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100))
CREATE TABLE Board (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100))
CREATE TABLE piHotel (Hotel nvarchar(50), Hotel2 nvarchar(10))
CREATE TABLE piRoom (Accom nvarchar(50), Room nvarchar(50), Accom2 nvarchar(10), Room2 nvarchar(10))
CREATE TABLE piBoard (Board nvarchar(50), Board2 nvarchar(10))
CREATE TABLE Transfer (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100), TrfType nvarchar(10), Direction nvarchar(1))
CREATE TABLE Excursion (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100))
CREATE TABLE ExcursionPack (RecID int PRIMARY KEY, Name nvarchar(100))
CREATE TABLE HandFee (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100))
CREATE TABLE Renting (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100))
CREATE TABLE Service (Code nvarchar(10) PRIMARY KEY, Type nvarchar(1))
CREATE TABLE AdService (Service nvarchar(10), Code nvarchar(10), Name nvarchar(100))
CREATE TABLE Airline (Code nvarchar(10) PRIMARY KEY, Name nvarchar(100))
CREATE TABLE Flight (Code nvarchar(10) PRIMARY KEY, DepAir nvarchar(10), ArrAir nvarchar(10))
CREATE TABLE FlightDay (FlightNo nvarchar(10), FlyDate datetime, AirLine nvarchar(10), DepCity int, DepAirPort nvarchar(10),
    DepTime datetime, ArrCity int, ArrAirPort nvarchar(10), ArrTime datetime)
CREATE TABLE ResMain (ResNo nvarchar(10) PRIMARY KEY, Operator nvarchar(10), PLOperator nvarchar(10), Office nvarchar(10),
    Market nvarchar(10), PLMarket nvarchar(10), Agency nvarchar(10), AgencyUser nvarchar(10), AuthorUser nvarchar(10),
    ResDate datetime, BegDate datetime, EndDate datetime, OptDate datetime, RecCrtDate datetime, DepCity int, ArrCity int,
    ResNote nvarchar(max), HoneyMoonRes nvarchar(1), Code1 nvarchar(20), Code2 nvarchar(20), Code3 nvarchar(20), Code4 nvarchar(20),
    ResStat int, ConfStat int, ConfStatDate datetime, Complete int, SaleResource int, SendInComing nvarchar(1), SendInComingDate datetime)
CREATE TABLE ResCust (ResNo nvarchar(10), CustNo int, Title int, SurName nvarchar(50), Name nvarchar(50), BirtDay datetime,
    Age int, PassSerie nvarchar(10), PassNo nvarchar(20), Nation int, Nationality nvarchar(3), Leader nvarchar(1))
CREATE TABLE ResService (RecID int IDENTITY(1,1) PRIMARY KEY, ResNo nvarchar(10), SeqNo int, ServiceType nvarchar(10),
    Service nvarchar(20), Supplier nvarchar(10), BegDate datetime, EndDate datetime, Duration int, Unit int, Adult int, Child int,
    DepLocation int, ArrLocation int, Room nvarchar(10), Accom nvarchar(10), Board nvarchar(10), AllotType nvarchar(1),
    DailyHotelAllot nvarchar(1), FlgClass nvarchar(10), GrpPackID int, TrfDt int, TrfDep nvarchar(20), TrfAt int, TrfArr nvarchar(20),
    PickupTime datetime, PickupNote nvarchar(200), RTrfDt int, RTrfDep nvarchar(20), RTrfAt int, RTrfArr nvarchar(20),
    RPickupTime datetime, RPickupNote nvarchar(200), SupNote nvarchar(max), StatSer int, StatConf int, StatConfDate datetime,
    NetPrice decimal(18,2), NetCur nvarchar(5), SalePrice decimal(18,2), SaleCur nvarchar(5), CrtDate datetime,
    SendSupplier nvarchar(1), SendSupplierDate datetime)
CREATE TABLE ResCon (ResNo nvarchar(10), ServiceID int, CustNo int)
CREATE TABLE ResServiceExt (RecID int IDENTITY(1,1) PRIMARY KEY, ResNo nvarchar(10), ServiceID int, ServiceType nvarchar(10),
    ExtService nvarchar(20), BegDate datetime, EndDate datetime, Duration int, Unit int, Adult int, Child int, Note nvarchar(max),
    NetPrice decimal(18,2), NetCur nvarchar(5), StatSer int, StatConf int, StatConfDate datetime)
CREATE TABLE ResConExt (ResNo nvarchar(10), ServiceID int, CustNo int)
CREATE TABLE UpdSendSuppLog (ServerName nvarchar(100), DataBaseName nvarchar(100), UserName nvarchar(100), IpAddr nvarchar(50),
    ResNo nvarchar(max))
CREATE TABLE SupConfLog (Supplier nvarchar(10), ServiceID int, ResNo nvarchar(10), ConfDate datetime, SejourConfStat nvarchar(1))
CREATE TABLE DocReportTmp (RecID int IDENTITY(1,1) PRIMARY KEY, ResNo nvarchar(10), DocType int, Status int, CrtDate datetime,
    CrtUser nvarchar(10), CrtAgency nvarchar(10))
CREATE TABLE PayType (Market nvarchar(10), Code nvarchar(10), PayCat int)
CREATE TABLE Journal (RecID int IDENTITY(1,1) PRIMARY KEY, Market nvarchar(10), Office nvarchar(10), CP nvarchar(1),
    AccountType int, Account nvarchar(20), PayDate datetime, PayType nvarchar(10), Amount decimal(18,2), Cur nvarchar(5),
    Allocated decimal(18,2), OppAccount nvarchar(20), InvoiceSerial nvarchar(10), InvoiceNo int, InvoiceDate datetime,
    UseInvRate nvarchar(1), ReceiptSerial nvarchar(10), ReceiptNo int, ReceiptDate datetime, ReceiptPrt nvarchar(1), AllocStat int,
    FixExRate decimal(18,6), FixExCur nvarchar(5), Locked nvarchar(1), Status nvarchar(1), CrtDate datetime, CrtUser nvarchar(10),
    ChgDate datetime, ChgUser nvarchar(10), BankComPerc decimal(18,2), PayAmount decimal(18,2), SendToAcc int, Remain decimal(18,2),
    RecType nvarchar(1), InvPaidRate decimal(18,6), InvPaidAmount decimal(18,2), CCNo nvarchar(30), CCTypeID int, CCBank nvarchar(50),
    CCExpDate nvarchar(10), CCSecNo nvarchar(10), InstalNum int, PosType int, PayNo nvarchar(20), TrfNo nvarchar(20),
    TaxAccNo nvarchar(20), CrtAgency nvarchar(10), ChgAgency nvarchar(10), ClientName nvarchar(100), ClientAddress nvarchar(200),
    ClientZip nvarchar(10), ClientCity nvarchar(50), ClientCountry nvarchar(50), CCHolder nvarchar(100), TaxOffice nvarchar(50),
    Reference nvarchar(50), Comment nvarchar(max), IntNote nvarchar(max), Resource int, PayTime datetime,
    FixExRateOld decimal(18,6), InvPaidRateOld decimal(18,6))
CREATE TABLE StopSale (RecID int IDENTITY(1,1) PRIMARY KEY, Hotel nvarchar(10), Room nvarchar(10), Accom nvarchar(10),
    Board nvarchar(10), Market nvarchar(10), Agency nvarchar(10), BegDate datetime, EndDate datetime, Supplier nvarchar(10),
    Explanation nvarchar(100), PubDate datetime, Status nvarchar(1), DispMsg nvarchar(200), MayIgnore nvarchar(1), PriceListNo int,
    AppType nvarchar(10), Location int, AllotType int, CrtDate datetime, CrtUser nvarchar(10), ChgDate datetime, ChgUser nvarchar(10),
    ForTV int, ForB2B int, ForB2C int, Resource int, MinNight int, MaxNight int, FromCity int, HotelCat nvarchar(10),
    ValidOnlyHotel int)
CREATE TABLE SeldarioHotContHeader (RecID int IDENTITY(1,1) PRIMARY KEY, SupplierName nvarchar(50), Hotel nvarchar(50),
    HotelName nvarchar(100), Operator nvarchar(50), OperatorName nvarchar(100), Season nvarchar(50), BegDate datetime,
    EndDate datetime, Currency nvarchar(5), PriceOpt int, SendDate datetime, CompDate datetime, Completed int,
    ResBegDate datetime, ResEndDate datetime, SpoNr int, PriceType nvarchar(10), Day1 int, Day2 int, Remark nvarchar(max),
    ContResource int, WeekendDays nvarchar(20))
CREATE TABLE SeldarioHotCont (MasRecID int, Accom nvarchar(50), AccomName nvarchar(100), Room nvarchar(50), RoomName nvarchar(40),
    Board nvarchar(50), BoardName nvarchar(100), Period nvarchar(50), BegDate datetime, EndDate datetime, PerType nvarchar(10),
    Adult float, ExtBed float, SalePer float, BoardPrice float, WeekendPrice float, PriceType nvarchar(10), ChdRefAccom nvarchar(50),
    ChdRefRoom nvarchar(50), ReviseNo int, ReviseDate datetime, Pax int, MinAdl int, MaxAdl int, MaxChd int, MaxPax int,
    WeekendPriceEBed float)
CREATE TABLE SeldarioHotContChd (MasRecID int, Period nvarchar(50), BegDate datetime, EndDate datetime, PerType nvarchar(10),
    Adl int, Accom nvarchar(50), Room nvarchar(50), Board nvarchar(50), ReviseNo int, ReviseDate datetime,
    C1Age1 int, C1Age2 int, C1Per int, C1Price float, C1WeekendPrice float, C2Age1 int, C2Age2 int, C2Per int, C2Price float,
    C2WeekendPrice float, C3Age1 int, C3Age2 int, C3Per int, C3Price float, C3WeekendPrice float, C4Age1 int, C4Age2 int,
    C4Per int, C4Price float, C4WeekendPrice float)
CREATE TABLE SeldarioHotRelease (MasRecID int, Accom nvarchar(50), Room nvarchar(50), Day int, BegDate datetime, EndDate datetime)
CREATE TABLE SeldarioHotAllot (MasRecID int, Accom nvarchar(50), Room nvarchar(50), AccomRef nvarchar(50), RoomRef nvarchar(50),
    Period nvarchar(50), Allot int)
CREATE TABLE SeldarioHotSPO (MasRecID int, SpoNo int, SpoType nvarchar(10), SellBegDate datetime, SellEndDate datetime,
    Accom nvarchar(50), Room nvarchar(50), Board nvarchar(50), ResBegDate datetime, ResEndDate datetime, XStay int, YPay int,
    Price float, ExtBedPrice float, BoardPrice float, PriceOpt int, Remark nvarchar(max), PriceType nvarchar(10),
    ChdRefAccom nvarchar(50), ChdRefRoom nvarchar(50), DaySpoType int, EBSellPer float, EBSellPrice float, RecDate datetime,
    EarlyApp nvarchar(10), SpoOpt nvarchar(10), EBChdOpt nvarchar(10), SellPer float, DaySpoRatio float, SellCur nvarchar(5),
    Day1 int, Day2 int, SpeCode1 nvarchar(20), ContSpo nvarchar(10), EarlyAppType nvarchar(10), LongStayType nvarchar(10),
    LongContDay int)
CREATE TABLE SeldarioHotContAccomPax (MasRecID int, Hotel nvarchar(50), Room nvarchar(50), Accom nvarchar(50), Adl int, Chd int,
    Inf int)
CREATE TABLE SeldarioHotStopSale (SeldarioHotel nvarchar(50), SeldarioHotelName nvarchar(100), SeldarioTurop nvarchar(50),
    SeldarioTuropName nvarchar(100), SeldarioRoom nvarchar(50), SeldarioRoomName nvarchar(100), SeldarioBoard nvarchar(50),
    SeldarioBoardName nvarchar(100), SeldarioAccom nvarchar(50), SeldarioAccomName nvarchar(100), BegDate datetime,
    EndDate datetime, PubDate datetime, Remark nvarchar(max), Completed int, SendDate datetime, AllotTypeChk nvarchar(10),
    SupplierName nvarchar(50), AppType nvarchar(10))
CREATE TABLE SeldarioHotOtherSPO (SeldarioHotel nvarchar(50), SeldarioHotelName nvarchar(100), SeldarioTurop nvarchar(50),
    SeldarioTuropName nvarchar(100), SeldarioRoom nvarchar(50), SeldarioRoomName nvarchar(100), SeldarioAccom nvarchar(50),
    SeldarioAccomName nvarchar(100), SeldarioBoard nvarchar(50), SeldarioBoardName nvarchar(100), SpoNo int,
    SpoType nvarchar(10), SellBegDate datetime, SellEndDate datetime, ResBegDate datetime, ResEndDate datetime, XStay int,
    YPay int, Price float, ExtBedPrice float, BoardPrice float, PriceOpt int, Remark nvarchar(max), PriceType nvarchar(10),
    ChdRefAccom nvarchar(50), ChdRefRoom nvarchar(50), DaySpoType int, EBSellPer float, EBSellPrice float, RecDate datetime,
    EarlyApp nvarchar(10), SpoOpt nvarchar(10), EBChdOpt nvarchar(10), SellPer float, DaySpoRatio float, SellCur nvarchar(5),
    Day1 int, Day2 int, SpeCode1 nvarchar(20), ContSpo nvarchar(10), EarlyAppType nvarchar(10), LongStayType nvarchar(10),
    LongContDay int, Completed int, CompDate datetime, CompUser nvarchar(10), SendDate datetime, CompSeason nvarchar(20),
    SupplierName nvarchar(50), EBSellChdPRice float)
CREATE TABLE SeldarioHotExtSrv (ExtSrv nvarchar(50), ExtSrvName nvarchar(100), SellBegDate datetime, SellEndDate datetime,
    BegDate datetime, EndDate datetime, DateType nvarchar(10), PrType nvarchar(10), MinStay int, SeldarioHotel nvarchar(50),
    SeldarioHotelName nvarchar(100), SeldarioTurop nvarchar(50), SeldarioTuropName nvarchar(100), Cur nvarchar(5),
    AdlPrice float, ChdAge1 int, ChdAge2 int, ChdPrice float, FirstChdFree nvarchar(1), InfAge1 int, InfAge2 int, InfPrice float,
    FirstInfFree nvarchar(1), Completed int, CompDate datetime, CompUser nvarchar(10), SendDate datetime,
    CompRemark nvarchar(max), SupplierName nvarchar(50))
CREATE TABLE SeldarioHotRest (SeldarioHotel nvarchar(50), SeldarioHotelName nvarchar(100), SeldarioRoom nvarchar(50),
    SeldarioRoomName nvarchar(100), SeldarioBoard nvarchar(50), SeldarioBoardName nvarchar(100), BegDate datetime,
    EndDate datetime, MinStay int)
CREATE TABLE SeldarioHotAllotExt (SeldarioHotel nvarchar(50), SeldarioHotelName nvarchar(100), SeldarioTurop nvarchar(50),
    SeldarioTuropName nvarchar(100), SeasonNr nvarchar(20), SeldarioRoom nvarchar(50), SeldarioRoomName nvarchar(100),
    SeldarioAccom nvarchar(50), SeldarioAccomName nvarchar(100), SeldarioRoomRef nvarchar(50), SeldarioRoomRefName nvarchar(100),
    SeldarioAccomRef nvarchar(50), SeldarioAccomRefName nvarchar(100), Period nvarchar(50), PerBegDate datetime,
    PerEndDate datetime, AllotCount int, Completed int, CompDate datetime, CompUser nvarchar(10), SendDate datetime,
    CompRemark nvarchar(max), SupplierName nvarchar(50), ContType nvarchar(10))
CREATE TABLE SeldarioHotFac (SeldarioHotel nvarchar(50), SeldarioHotelName nvarchar(100), FacNo int, FacName nvarchar(100),
    Unit int, Priced nvarchar(10), DispNo int, YN nvarchar(10), Note nvarchar(max), Completed int, CompDate datetime,
    CompUser nvarchar(10), SendDate datetime, CompRemark nvarchar(max), SupplierName nvarchar(50), PartNr int)
CREATE TABLE SeldarioHotRoomFac (SeldarioHotel nvarchar(50), SeldarioHotelName nvarchar(100), FacNo int, FacName nvarchar(100),
    SeldarioRoom nvarchar(50), SeldarioRoomName nvarchar(100), Unit int, Priced nvarchar(10), DispNo int, YN nvarchar(10),
    Note nvarchar(max), Completed int, CompDate datetime, CompUser nvarchar(10), SendDate datetime, CompRemark nvarchar(max),
    SupplierName nvarchar(50), PartNr int)

INSERT INTO ParamSystem (Market, CustomRegID, SystemAdminMails, SejourImportNotificationMails, SMTPServer, SMTPAccount, SMTPPass,
    SMTPauth) VALUES ('', '', '', '', '', '', '', '')
GO

-- a, unless it is NULL or empty; else b
CREATE FUNCTION dbo.IsEmpty(@a nvarchar(4000), @b nvarchar(4000)) RETURNS nvarchar(4000)
AS
BEGIN
    RETURN CASE WHEN @a IS NULL OR @a = '' THEN @b ELSE @a END
END
GO

-- The supplier's answer for one reservation service: E confirms it (and the reservation once all
-- its services are confirmed), H refuses it; either way SupConfLog gets a row.
CREATE PROCEDURE usp_SetSejourServiceConfirm @RecID int, @SeldarioStat nvarchar(1), @UserCode nvarchar(10),
    @TVNote nvarchar(max), @SeldarioUser nvarchar(50)
AS
BEGIN
    IF @SeldarioStat = 'E'
    BEGIN
        UPDATE ResService SET StatConf = 1, StatConfDate = GETDATE() WHERE RecID = @RecID AND StatSer IN (0, 1)
        UPDATE ResMain SET ConfStat = 1, ConfStatDate = GETDATE()
        WHERE ResNo = (SELECT ResNo FROM ResService WHERE RecID = @RecID)
          AND (SELECT COUNT(*) FROM ResService WHERE ResNo = (SELECT ResNo FROM ResService WHERE RecID = @RecID)
                 AND StatConf <> 1 AND StatSer IN (0, 1)) = 0
    END
    ELSE IF @SeldarioStat = 'H'
    BEGIN
        UPDATE ResService SET StatConf = 2, StatConfDate = GETDATE() WHERE RecID = @RecID AND StatSer IN (0, 1)
        UPDATE ResServiceExt SET StatConf = 2, StatConfDate = GETDATE() WHERE ServiceID = @RecID AND StatSer IN (0, 1)
    END
    INSERT INTO SupConfLog (Supplier, ServiceID, ResNo, ConfDate, SejourConfStat)
    VALUES (@UserCode, @RecID, (SELECT ResNo FROM ResService WHERE RecID = @RecID), GETDATE(), @SeldarioStat)
END
GO
