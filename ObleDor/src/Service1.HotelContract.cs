/*
 * Receives a hotel price contract through a web service call and writes it into the Seldario
 * contract tables inside one database transaction. Once the caller's credentials pass
 * CheckService, a header row is inserted, or an existing header id is taken from RecordID. That
 * id, MasRecID, becomes the key under which every room-price, child-price, release, allotment,
 * special-offer and room-occupancy row is inserted. A split send is supported: a first call with
 * ParcaliGonderim "Y" and no RecordID commits only the header and returns its id, and a later call
 * passing that id adds the detail rows. When requested, a notification e-mail built from the
 * header values is attempted before the final commit, and the outcome comes back as a string:
 * "CheckUser", an exception message, the new header id or "OK".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using WELTAZO;
using System.Data;

namespace ObleDor
{
    /// <summary>
    /// Summary description for Service1
    /// </summary>
    public partial class Service1 : System.Web.Services.WebService
    {
        /// <summary>
        /// The lists are processed in a fixed order: headers, room prices, child prices, releases,
        /// allotments, special offers, then room occupancy. Every detail row is written with
        /// MasRecID as its parent key, so the header step must finish before any child insert. An
        /// empty RecordID means a header is created here, while a numeric RecordID attaches the
        /// details to an existing header. The string flags are compared with "Y" exactly, so any
        /// other value, including "y", counts as no.
        /// </summary>
        [WebMethod]
        public string SeldarioFiyatGonder(List<SeldarioBaslik> SeldarioBaslikParam, List<SeldarioOdaFiy> OdaFiyParam, List<SeldarioCocFiy> CocFiyParam, 
                                     List<Opsiyon> OpsParam, List<Kontenjan> KonParam, List<Aksiyon> AksParam, List<OtelOdaDty> OtelOdaDtyParam,
                                     string UserCode, string UserPass, string ParcaliGonderim, string RecordID, string MailGonder)
        {
            // Authentication runs before any connection is opened, so a rejected caller causes no
            // database work, and any result other than "OK" from CheckService ends the call.
            if (CheckService(UserCode, UserPass) != "OK")
            {
                // Callers tell this fixed reply apart from an exception message or a header id by
                // its exact text.
                return "CheckUser";
            }
            
            // The connection string is looked up by name through getConnString. The DataBase
            // wrapper built on it carries the connection and the transaction used by every query
            // below.
            string ConnString = getConnString("GALVOTO");
            DataBase db = new DataBase(ConnString);

            // These values feed only the notification mail and are set only while headers are
            // inserted, so on a call that supplies RecordID they keep their initial values.
            string supplierName = "";
            string hotelName = "";
            string begDate = "";
            string endDate = "";
            // strMessage is the single result text; each exit path sets it before returning.
            string strMessage;

            string sQuery;
            try
            {
                // The connection is opened inside the try so that the finally block closes it on
                // every exit, including the early returns from the inner catch blocks.
                db.OpenConnection();
                // One transaction spans the header and all detail inserts, so a failure anywhere
                // in a full send leaves no partial contract behind. The inner catch blocks roll
                // the transaction back themselves before returning.
                db.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                DataTable dt;
                // An empty RecordID selects header creation. A null RecordID is not equal to "",
                // so it goes to the else branch, where Convert.ToInt32 of a null string yields 0.
                if (RecordID == "")
                {
                    // Each header in the list is inserted in turn and MasRecID is overwritten
                    // every time, so with two headers the detail rows attach to the second
                    // header's id.
                    foreach (SeldarioBaslik fo in SeldarioBaslikParam)
                    {
                        // The insert and the SCOPE_IDENTITY select run as one batch, so the
                        // returned RecID is the identity created by this insert in this scope.
                        // SendDate is stamped by the server with GETDATE(), CompDate starts as
                        // NULL, and Completed and ContResource start at 0.
                        sQuery = @" insert into SeldarioHotContHeader (SupplierName,Hotel,HotelName,Operator,OperatorName,Season,BegDate,EndDate,Currency,PriceOpt,SendDate,CompDate,Completed,ResBegDate,ResEndDate,SpoNr,PriceType,Day1,Day2,Remark,ContResource,WeekendDays) " +
                                 @" Values (@SupplierName,@Hotel,@HotelName,@Operator,@OperatorName,@Season,@BegDate,@EndDate,@Currency,@PriceOpt,GETDATE(),Null,0,@ResBegDate,@ResEndDate,@SpoNr,@PriceType,@Day1,@Day2,@Remark,0,@WeekendDays) " +
                                 @" Select SCOPE_IDENTITY() as RecID ";
                        try
                        {
                            // ExecuteDataTable is used rather than ExecuteNoneQuery because the
                            // batch returns a one-row, one-column table holding the new identity.
                            dt = db.ExecuteDataTable(sQuery, new DataBaseParameter("@SupplierName", fo.SupplierName),
                                                             new DataBaseParameter("@Hotel", fo.Hotel),
                                                             new DataBaseParameter("@HotelName", fo.HotelName),
                                                             new DataBaseParameter("@Operator", fo.Operator),
                                                             new DataBaseParameter("@OperatorName", fo.OperatorName),
                                                             new DataBaseParameter("@Season", fo.Season),
                                                             new DataBaseParameter("@BegDate", fo.BegDate),
                                                             new DataBaseParameter("@EndDate", fo.EndDate),
                                                             new DataBaseParameter("@Currency", fo.Currency),
                                                             new DataBaseParameter("@PriceOpt", fo.PriceOpt),
                                                             new DataBaseParameter("@ResBegDate", fo.ResBegDate),
                                                             new DataBaseParameter("@ResEndDate", fo.ResEndDate),
                                                             new DataBaseParameter("@SpoNr", fo.SpoNr),
                                                             new DataBaseParameter("@PriceType", fo.PriceType),
                                                             new DataBaseParameter("@Day1", fo.Day1),
                                                             new DataBaseParameter("@Day2", fo.Day2),
                                                             new DataBaseParameter("@Remark", fo.Remark),
                                                             new DataBaseParameter("@WeekendDays", fo.WeekendDays));
                            supplierName = fo.SupplierName;
                            hotelName = fo.HotelName;
                            // The dates are turned into two-digit day, two-digit month and
                            // four-digit year joined by dots for the mail body. A value that
                            // Convert.ToDateTime cannot read throws here and is handled like an
                            // insert failure.
                            begDate = Convert.ToDateTime(fo.BegDate).ToString("dd.MM.yyyy");
                            endDate = Convert.ToDateTime(fo.EndDate).ToString("dd.MM.yyyy");

                            // SCOPE_IDENTITY returns a numeric value, which is converted through
                            // its string form into the int key that every detail table stores as
                            // MasRecID.
                            MasRecID = Convert.ToInt32(dt.Rows[0][0].ToString());
                        }
                        catch (Exception ex)
                        {
                            // The rollback must happen here, because returning from inside this
                            // try skips the outer catch. The finally block still closes the
                            // connection, and the caller receives only the exception text.
                            db.RollBackTransaction();
                            strMessage = ex.Message;
                            return strMessage;
                        }
                    }
                }
                else
                    MasRecID = Convert.ToInt32(RecordID);

                // This is the first step of a split send: only the headers are committed and the
                // new id is returned as text, for example "1234". The caller passes that text back
                // as RecordID to send the details. When RecordID is given, this flag has no effect
                // and the full detail path runs, and no mail is attempted on this early return.
                if (ParcaliGonderim == "Y" && RecordID == "")
                {
                    db.CommitTransaction();
                    strMessage = MasRecID.ToString();
                    return strMessage;
                }

                // Room prices are inserted one row per item. An empty list inserts nothing, and
                // processing moves on to the next list.
                foreach (SeldarioOdaFiy od in OdaFiyParam)
                {
                    sQuery = " insert into SeldarioHotCont (MasRecID,Accom,AccomName,Room,RoomName,Board,BoardName,Period,BegDate,EndDate,PerType,Adult,ExtBed,BoardPrice, " +
                             "                          WeekendPrice,PriceType,ChdRefAccom,ChdRefRoom,ReviseNo,ReviseDate, " +
                             "                          Pax,MinAdl,MaxAdl,MaxChd,MaxPax,WeekendPriceEBed) " +
                             " Values (@MasRecID,@Accom,@AccomName,@Room,@RoomName,@Board,@BoardName,@Period,@BegDate,@EndDate,@PerType,@Adult,@ExtBed,@BoardPrice, "+
                             "          @WeekendPrice,@PriceType,@ChdRefAccom,@ChdRefRoom,@ReviseNo,@ReviseDate, "+
                             "          @Pax,@MinAdl,@MaxAdl,@MaxChd,@MaxPax,@WeekendPriceEBed) ";

                    try
                    {
                        // Numeric fields use -1 to mean "no value": anything greater than -1 is
                        // stored, so 0 stays 0, while -1 or any other negative is written as
                        // DBNull. RoomName is cut to its first 40 characters, so a 45-character
                        // name loses its last 5. A null RoomName throws on Length and is handled
                        // by the catch below.
                        db.ExecuteNoneQuery(sQuery, new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Accom", od.Accom),
                                                    new DataBaseParameter("@AccomName", od.AccomName),
                                                    new DataBaseParameter("@Room", od.Room),
                                                    new DataBaseParameter("@RoomName", (od.RoomName.Length > 40 ? od.RoomName.Substring(0, 40) : od.RoomName)),
                                                    new DataBaseParameter("@Board", od.Board),
                                                    new DataBaseParameter("@BoardName", od.BoardName),
                                                    new DataBaseParameter("@Period", od.Period),
                                                    new DataBaseParameter("@BegDate", od.BegDate),
                                                    new DataBaseParameter("@EndDate", od.EndDate),
                                                    new DataBaseParameter("@PerType", od.PerType),
                                                    new DataBaseParameter("@Adult", (od.Adult > -1 ? (object)od.Adult : Convert.DBNull)),
                                                    new DataBaseParameter("@ExtBed", (od.ExtBed > -1 ? (object)od.ExtBed : Convert.DBNull)),
                                                    new DataBaseParameter("@BoardPrice", (od.BoardPrice > -1 ? (object)od.BoardPrice : Convert.DBNull)),
                                                    new DataBaseParameter("@WeekendPrice", (od.WeekendPrice > -1 ? (object)od.WeekendPrice : Convert.DBNull)),
                                                    new DataBaseParameter("@PriceType", od.PriceType),
                                                    new DataBaseParameter("@ChdRefAccom", od.ChdRefAccom),
                                                    new DataBaseParameter("@ChdRefRoom", od.ChdRefRoom),
                                                    new DataBaseParameter("@ReviseNo", od.ReviseNo),
                                                    new DataBaseParameter("@ReviseDate", od.ReviseDate),
                                                    new DataBaseParameter("@Pax", od.Pax),
                                                    new DataBaseParameter("@MinAdl", od.MinAdl),
                                                    new DataBaseParameter("@MaxAdl", od.MaxAdl),
                                                    new DataBaseParameter("@MaxChd", od.MaxChd),
                                                    new DataBaseParameter("@MaxPax", od.MaxPax),
                                                    new DataBaseParameter("@WeekendPriceEBed", (od.WeekendPriceEBed > -1 ? (object)od.WeekendPriceEBed : Convert.DBNull)));
                    }
                    catch (Exception ex)
                    {
                        // Any failure rolls back everything written so far in this call, including
                        // a header inserted in the same call, and returns the database error text
                        // instead of "OK".
                        db.RollBackTransaction();
                        strMessage = ex.Message;
                        return strMessage;
                    }
                }

               
                // Child price rows carry up to four child age bands, C1 to C4. Each band has its
                // own age range, percentage, price and weekend price.
                foreach (SeldarioCocFiy cc in CocFiyParam)
                {
                    sQuery = @" insert into SeldarioHotContChd (MasRecID,Period,BegDate,EndDate,PerType,Adl,Accom,Room,Board,ReviseNo,ReviseDate, " +
                             " C1Age1,C1Age2,C1Per,C1Price,C2Age1,C2Age2,C2Per,C2Price,C3Age1,C3Age2,C3Per,C3Price,C4Age1,C4Age2,C4Per,C4Price, " +
                             " C1WeekendPrice,C2WeekendPrice,C3WeekendPrice,C4WeekendPrice) " +
                             @" Values (@MasRecID,@Period,@BegDate,@EndDate,@PerType,@Adl,@Accom,@Room,@Board,@ReviseNo,@ReviseDate, " +
                             @" @C1Age1,@C1Age2,@C1Per,@C1Price,@C2Age1,@C2Age2,@C2Per,@C2Price,@C3Age1,@C3Age2,@C3Per,@C3Price,@C4Age1,@C4Age2,@C4Per,@C4Price,
                                @C1WeekendPrice,@C2WeekendPrice,@C3WeekendPrice,@C4WeekendPrice) ";
                    try
                    {
                        // Dates follow a different rule from the numbers: a BegDate or EndDate no
                        // later than ten years before today is stored as NULL, which also turns an
                        // unset DateTime (its minimum value) into NULL. Each band field follows
                        // the -1 rule, so a band whose fields are all -1 is stored as all NULLs.
                        db.ExecuteNoneQuery(sQuery, new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Period", cc.Period),
                                                    new DataBaseParameter("@BegDate", (cc.BegDate > DateTime.Today.AddYears(-10) ? (object)cc.BegDate : Convert.DBNull)),
                                                    new DataBaseParameter("@EndDate", (cc.EndDate > DateTime.Today.AddYears(-10) ? (object)cc.EndDate : Convert.DBNull)),
                                                    new DataBaseParameter("@PerType", cc.PerType),
                                                    new DataBaseParameter("@Adl", cc.Adl),
                                                    new DataBaseParameter("@Accom", cc.Accom),
                                                    new DataBaseParameter("@Room", cc.Room),
                                                    new DataBaseParameter("@Board", cc.Board),
                                                    new DataBaseParameter("@ReviseNo", cc.ReviseNo),
                                                    new DataBaseParameter("@ReviseDate", cc.ReviseDate),
                                                    new DataBaseParameter("@C1Age1", (cc.C1Age1 > -1 ? (object)cc.C1Age1 : Convert.DBNull)),
                                                    new DataBaseParameter("@C1Age2", (cc.C1Age2 > -1 ? (object)cc.C1Age2 : Convert.DBNull)),
                                                    new DataBaseParameter("@C1Per", (cc.C1Per > -1 ? (object)cc.C1Per : Convert.DBNull)),
                                                    new DataBaseParameter("@C1Price", (cc.C1Price > -1 ? (object)cc.C1Price : Convert.DBNull)),
                                                    new DataBaseParameter("@C1WeekendPrice", (cc.C1WeekendPrice > -1 ? (object)cc.C1WeekendPrice : Convert.DBNull)),
                                                    new DataBaseParameter("@C2Age1", (cc.C2Age1 > -1 ? (object)cc.C2Age1 : Convert.DBNull)),
                                                    new DataBaseParameter("@C2Age2", (cc.C2Age2 > -1 ? (object)cc.C2Age2 : Convert.DBNull)),
                                                    new DataBaseParameter("@C2Per", (cc.C2Per > -1 ? (object)cc.C2Per : Convert.DBNull)),
                                                    new DataBaseParameter("@C2Price", (cc.C2Price > -1 ? (object)cc.C2Price : Convert.DBNull)),
                                                    new DataBaseParameter("@C2WeekendPrice", (cc.C2WeekendPrice > -1 ? (object)cc.C2WeekendPrice : Convert.DBNull)),
                                                    new DataBaseParameter("@C3Age1", (cc.C3Age1 > -1 ? (object)cc.C3Age1 : Convert.DBNull)),
                                                    new DataBaseParameter("@C3Age2", (cc.C3Age2 > -1 ? (object)cc.C3Age2 : Convert.DBNull)),
                                                    new DataBaseParameter("@C3Per", (cc.C3Per > -1 ? (object)cc.C3Per : Convert.DBNull)),
                                                    new DataBaseParameter("@C3Price", (cc.C3Price > -1 ? (object)cc.C3Price : Convert.DBNull)),
                                                    new DataBaseParameter("@C3WeekendPrice", (cc.C3WeekendPrice > -1 ? (object)cc.C3WeekendPrice : Convert.DBNull)),
                                                    new DataBaseParameter("@C4Age1", (cc.C4Age1 > -1 ? (object)cc.C4Age1 : Convert.DBNull)),
                                                    new DataBaseParameter("@C4Age2", (cc.C4Age2 > -1 ? (object)cc.C4Age2 : Convert.DBNull)),
                                                    new DataBaseParameter("@C4Per", (cc.C4Per > -1 ? (object)cc.C4Per : Convert.DBNull)),
                                                    new DataBaseParameter("@C4Price", (cc.C4Price > -1 ? (object)cc.C4Price : Convert.DBNull)),
                                                    new DataBaseParameter("@C4WeekendPrice", (cc.C4WeekendPrice > -1 ? (object)cc.C4WeekendPrice : Convert.DBNull))
                                                   );
                    }
                    catch (Exception ex)
                    {
                        // This is the same rollback-and-return pattern as the other lists. Once
                        // one row fails, the later lists are not attempted.
                        db.RollBackTransaction();
                        strMessage = ex.Message;
                        return strMessage;
                    }
                }

                // Rows for SeldarioHotRelease link an accommodation and room to a day count over a
                // date range. Only Day uses the -1 rule; the other fields pass through unchanged.
                foreach (Opsiyon op in OpsParam)
                {
                    sQuery = @" insert into SeldarioHotRelease (MasRecID,Accom,Room,Day,BegDate,EndDate) " +
                             @" Values (@MasRecID,@Accom,@Room,@Day,@BegDate,@EndDate) ";
                    try
                    {
                        db.ExecuteNoneQuery(sQuery, new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Accom", op.Accom),
                                                    new DataBaseParameter("@Room", op.Room),
                                                    new DataBaseParameter("@Day", (op.Day > -1 ? (object)op.Day : Convert.DBNull)),
                                                    new DataBaseParameter("@BegDate", op.BegDate),
                                                    new DataBaseParameter("@EndDate", op.EndDate)
                                                   );

                    }
                    catch (Exception ex)
                    {
                        db.RollBackTransaction();
                        strMessage = ex.Message;
                        return strMessage;
                    }
                }

                // Rows for SeldarioHotAllot pass AccomRef and RoomRef through as given. Only Allot
                // is nulled, when it is -1 or below.
                foreach (Kontenjan kn in KonParam)
                {
                    sQuery = @" insert into SeldarioHotAllot (MasRecID,Accom,Room,AccomRef,RoomRef,Period,Allot) " +
                             @" Values (@MasRecID,@Accom,@Room,@AccomRef,@RoomRef,@Period,@Allot) ";
                    try
                    {
                        db.ExecuteNoneQuery(sQuery, new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Accom", kn.Accom),
                                                    new DataBaseParameter("@Room", kn.Room),
                                                    new DataBaseParameter("@AccomRef", kn.AccomRef),
                                                    new DataBaseParameter("@RoomRef", kn.RoomRef),
                                                    new DataBaseParameter("@Period", kn.Period),
                                                    new DataBaseParameter("@Allot", (kn.Allot > -1 ? (object)kn.Allot : Convert.DBNull))
                                                   );

                    }
                    catch (Exception ex)
                    {
                        db.RollBackTransaction();
                        strMessage = ex.Message;
                        return strMessage;
                    }
                }

                // Rows for SeldarioHotSPO apply the -1 rule to the stay and pay counts, prices,
                // PriceOpt, percentages, ratio and Day1/Day2. Dates, codes, flags, LongStayType
                // and LongContDay are passed as received.
                foreach (Aksiyon ak in AksParam)
                {
                    sQuery = @" insert into SeldarioHotSPO (MasRecID,SpoNo,SpoType,SellBegDate,SellEndDate,Accom,Room,Board,ResBegDate,ResEndDate, " +
                             @"                        XStay,YPay,Price,ExtBedPrice,BoardPrice,PriceOpt,Remark,PriceType,ChdRefAccom,ChdRefRoom, " +
                             @"                        DaySpoType,EBSellPer,EBSellPrice,RecDate,EarlyApp,SpoOpt,EBChdOpt,SellPer,DaySpoRatio, " +
                             @"                        SellCur,Day1,Day2,SpeCode1,ContSpo,EarlyAppType,LongStayType,LongContDay) " +
                             " Values (@MasRecID,@SpoNo,@SpoType,@SellBegDate,@SellEndDate,@Accom,@Room,@Board,@ResBegDate,@ResEndDate, " +
                             " @XStay,@YPay,@Price,@ExtBedPrice,@BoardPrice,@PriceOpt,@Remark,@PriceType,@ChdRefAccom,@ChdRefRoom, " +
                             " @DaySpoType,@EBSellPer,@EBSellPrice,@RecDate,@EarlyApp,@SpoOpt,@EBChdOpt,@SellPer,@DaySpoRatio, " +
                             " @SellCur,@Day1,@Day2,@SpeCode1,@ContSpo,@EarlyAppType,@LongStayType,@LongContDay) ";
                    try
                    {
                        // For example, with XStay 7 and YPay 6 both values are stored, but with
                        // YPay -1 only XStay is stored and YPay becomes NULL.
                        db.ExecuteNoneQuery(sQuery, new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@SpoNo", ak.SpoNo),
                                                    new DataBaseParameter("@SpoType", ak.SpoType),
                                                    new DataBaseParameter("@SellBegDate", ak.SellBegDate),
                                                    new DataBaseParameter("@SellEndDate", ak.SellEndDate),
                                                    new DataBaseParameter("@Accom", ak.Accom),
                                                    new DataBaseParameter("@Room", ak.Room),
                                                    new DataBaseParameter("@Board", ak.Board),
                                                    new DataBaseParameter("@ResBegDate", ak.ResBegDate),
                                                    new DataBaseParameter("@ResEndDate", ak.ResEndDate),
                                                    new DataBaseParameter("@XStay", (ak.XStay > -1 ? (object)ak.XStay : Convert.DBNull)),
                                                    new DataBaseParameter("@YPay", (ak.YPay > -1 ? (object)ak.YPay : Convert.DBNull)),
                                                    new DataBaseParameter("@Price", (ak.Price > -1 ? (object)ak.Price : Convert.DBNull)),
                                                    new DataBaseParameter("@ExtBedPrice", (ak.ExtBedPrice > -1 ? (object)ak.ExtBedPrice : Convert.DBNull)),
                                                    new DataBaseParameter("@BoardPrice", (ak.BoardPrice > -1 ? (object)ak.BoardPrice : Convert.DBNull)),
                                                    new DataBaseParameter("@PriceOpt", (ak.PriceOpt > -1 ? (object)ak.PriceOpt : Convert.DBNull)),
                                                    new DataBaseParameter("@Remark", ak.Remark),
                                                    new DataBaseParameter("@PriceType", ak.PriceType),
                                                    new DataBaseParameter("@ChdRefAccom", ak.ChdRefAccom),
                                                    new DataBaseParameter("@ChdRefRoom", ak.ChdRefRoom),
                                                    new DataBaseParameter("@DaySpoType", (ak.DaySpoType > -1 ? (object)ak.DaySpoType : Convert.DBNull)),
                                                    new DataBaseParameter("@EBSellPer", (ak.EBSellPer > -1 ? (object)ak.EBSellPer : Convert.DBNull)),
                                                    new DataBaseParameter("@EBSellPrice", (ak.EBSellPrice > -1 ? (object)ak.EBSellPrice : Convert.DBNull)),
                                                    new DataBaseParameter("@RecDate", ak.RecDate),
                                                    new DataBaseParameter("@EarlyApp", ak.EarlyApp),
                                                    new DataBaseParameter("@SpoOpt", ak.SpoOpt),
                                                    new DataBaseParameter("@EBChdOpt", ak.EBChdOpt),
                                                    new DataBaseParameter("@SellPer", (ak.SellPer > -1 ? (object)ak.SellPer : Convert.DBNull)),
                                                    new DataBaseParameter("@DaySpoRatio", (ak.DaySpoRatio > -1 ? (object)ak.DaySpoRatio : Convert.DBNull)),
                                                    new DataBaseParameter("@SellCur", ak.SellCur),
                                                    new DataBaseParameter("@Day1", (ak.Day1 > -1 ? (object)ak.Day1 : Convert.DBNull)),
                                                    new DataBaseParameter("@Day2", (ak.Day2 > -1 ? (object)ak.Day2 : Convert.DBNull)),
                                                    new DataBaseParameter("@SpeCode1", ak.SpeCode1),
                                                    new DataBaseParameter("@ContSpo", ak.ContSpo),
                                                    new DataBaseParameter("@EarlyAppType", ak.EarlyAppType),
                                                    new DataBaseParameter("@LongStayType", ak.LongStayType),
                                                    new DataBaseParameter("@LongContDay", ak.LongContDay)
                                                   );
                    }
                    catch (Exception ex)
                    {
                        db.RollBackTransaction();
                        strMessage = ex.Message;
                        return strMessage;
                    }
                }

                // Room occupancy rows, holding adult, child and infant counts per hotel, room and
                // accommodation, are the last detail list written.
                foreach (OtelOdaDty od in OtelOdaDtyParam)
                {
                    sQuery = " insert into SeldarioHotContAccomPax (MasRecID,Hotel,Room,Accom,Adl,Chd,Inf) " +
                             " Values (@MasRecID,@Hotel,@Room,@Accom,@Adl,@Chd,@Inf) ";

                    try
                    {
                        db.ExecuteNoneQuery(sQuery, new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Hotel", od.Hotel),
                                                    new DataBaseParameter("@Room", od.Room),
                                                    new DataBaseParameter("@Accom", od.Accom),
                                                    new DataBaseParameter("@Adl", od.Adl),
                                                    new DataBaseParameter("@Chd", od.Chd),
                                                    new DataBaseParameter("@Inf", od.Inf)
                                                   );
                    }
                    catch (Exception ex)
                    {
                        // Unlike the other lists, the message returned here also carries
                        // db.QueryString after a " _ " separator. The caller therefore sees the
                        // statement text reported by the wrapper alongside the error.
                        db.RollBackTransaction();
                        strMessage = ex.Message + " _ " + db.QueryString;
                        return strMessage;
                    }
                }

                //Inform Mail
                if (MailGonder == "Y")
                {
                    // The whole notification step sits in its own try with an empty catch. Any
                    // failure in reading settings, finding a recipient or sending is ignored, and
                    // the contract is still committed below.
                    try
                    {
                        // The default recipients come from the SystemAdminMails column of
                        // ParamSystem. Rows[0] needs the query to return a row; otherwise the
                        // exception lands in the empty catch and no mail is sent.
                        string query = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                        DataTable dts = db.ExecuteDataTable(query);

                        string strMails;
                        strMails = dts.Rows[0]["SystemAdminMails"].ToString();

                        // The CustomRegID read from ParamSystem decides below who is mailed and
                        // whether the mail is sent at all.
                        string qr = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                        DataTable dtcr = db.ExecuteDataTable(qr);
                        string sCustomRegID = dtcr.Rows[0][0].ToString();
                        // For one specific CustomRegID, the recipient list is replaced by the
                        // email2 of the supplier matched to the calling UserCode through
                        // dbo.IsEmpty(HandlingSupplier, Code). If no supplier matches, Rows[0]
                        // throws and the mail step is skipped.
                        if (sCustomRegID == "0855101")
                        {
                           string qr2 = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = @UserCode ";
                           DataTable dt2 = db.ExecuteDataTable(qr2, new DataBaseParameter("@UserCode", UserCode));
                           strMails = dt2.Rows[0]["email2"].ToString();
                        }

                        // An empty recipient list ends the mail step without reading the SMTP
                        // settings.
                        if (strMails != "")
                        {
                            // The SMTP settings come from ParamSystem. SMTPPort must hold an
                            // integer, since Convert.ToInt32 on other text throws into the empty
                            // catch.
                            string qry = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                            DataTable dtMail = db.ExecuteDataTable(qry);
                            string strSMTPServer;
                            int nSMTPPort;
                            string strSMTPAccount;
                            string strSMTPPwd;
                            string strSMTPAuth;

                            strSMTPServer = dtMail.Rows[0]["SMTPServer"].ToString();
                            nSMTPPort = Convert.ToInt32(dtMail.Rows[0]["SMTPPort"].ToString());
                            strSMTPAccount = dtMail.Rows[0]["SMTPAccount"].ToString();
                            strSMTPPwd = dtMail.Rows[0]["SMTPPass"].ToString();
                            strSMTPAuth = dtMail.Rows[0]["SMTPauth"].ToString();

                            // A mail is composed only when the server, account and password are
                            // all non-empty.
                            if (strSMTPServer != "" && strSMTPAccount != "" && strSMTPPwd != "")
                            {
                                // The body is an HTML table of three label and value rows
                                // (supplier, hotel, contract dates), separated by 5px spacer rows.
                                StringBuilder sbm = new StringBuilder();
                                sbm.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel Contract</font></b></p>");
                                sbm.Append("<table border=\"0\">");
                                sbm.Append(string.Format("<tr>"));
                                sbm.Append(string.Format("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>"));
                                // The supplier and hotel names are HTML-encoded, so characters
                                // such as < or & in them show as text instead of altering the
                                // markup. The dates are already plain digits and dots.
                                sbm.Append(string.Format("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(supplierName)));
                                sbm.Append(string.Format("</tr>"));
                                sbm.Append(string.Format("<tr style='height:5px'><td></td><td></td></tr>"));
                                sbm.Append(string.Format("<tr>"));
                                sbm.Append(string.Format("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>"));
                                sbm.Append(string.Format("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(hotelName)));
                                sbm.Append(string.Format("</tr>"));
                                sbm.Append(string.Format("<tr style='height:5px'><td></td><td></td></tr>"));
                                sbm.Append(string.Format("<tr>"));
                                sbm.Append(string.Format("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Contract Dates:</font></b></td>"));
                                sbm.Append(string.Format("<td><b>{0} - {1}</b></td>", begDate, endDate));
                                sbm.Append(string.Format("</tr>"));
                                sbm.Append("</table>");

                                string body = sbm.ToString();
                                // The subject uses the hotel name of the last header inserted in
                                // this call.
                                string subject = "New Hotel Contract for " + hotelName;

                                // Semicolon-separated addresses are converted to commas before
                                // they are handed to Mail.SendMail, so "first;second" becomes
                                // "first,second".
                                strMails = strMails.Replace(';', ',');

                                // For another specific CustomRegID, the mail is built but not
                                // sent.
                                if (sCustomRegID != "0970801")
                                {
                                    // The SMTP account serves as both sender address and login,
                                    // with the password, server and port taken from ParamSystem,
                                    // and the last argument is passed as null.
                                    Mail.SendMail(strSMTPAccount, strMails, subject, body, strSMTPServer, nSMTPPort, strSMTPPwd, null);
                                }

                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // The commit happens only after every list and the optional mail step, so a full
                // send is stored all at once or not at all.
                db.CommitTransaction();
                strMessage = "OK";
                
            }
            catch (Exception Ex)
            {
                // The outer catch handles failures outside the per-row try blocks and returns
                // their message. Examples are opening the connection, starting the transaction or
                // converting a non-numeric RecordID.
                db.RollBackTransaction();
                strMessage = Ex.Message;
            }
            finally
            {
                // This runs on every exit after the connection attempt, including the early
                // returns from the inner catch blocks and the split-send return.
                db.CloseConnection();
            }
            // This is reached on both the success path, returning "OK", and the outer-catch path,
            // returning the exception text.
            return strMessage;
        }
    }
}
