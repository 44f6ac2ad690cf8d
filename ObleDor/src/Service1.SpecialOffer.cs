/*
 * Saves one special-offer price contract sent by a web-service caller into four tables inside a
 * single database transaction: header rows, room and board prices, child prices, and room
 * occupancy rows. The steps run in that order because every detail row is tagged with MasRecID,
 * which only the header loop sets from the header's new identity. A failed insert rolls the
 * transaction back and returns the exception message as the result, and success returns "OK".
 * Before committing, it tries to email a short HTML notice about the new offer, using recipients
 * and SMTP settings read from ParamSystem; any failure in that step is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data;
using WELTAZO;



namespace ObleDor
{
    public partial class Service1 : System.Web.Services.WebService
    {
        /// <summary>
        /// Web method that reports its outcome as a string rather than an exception: "CheckUser"
        /// for rejected credentials, an exception message on failure, or "OK" once everything is
        /// committed.
        /// </summary>
        [WebMethod]
        public string AksFiyatGonder(List<SeldarioBaslik> SeldarioBaslikParam, List<SeldarioOdaFiy> OdaFiyParam, List<SeldarioCocFiy> CocFiyParam, List<OtelOdaDty> OtelOdaDtyParam, string UserCode, string UserPass)
        {
            // The credentials are checked before any connection is opened, and anything other than
            // exactly "OK" from CheckService ends the call.
            if (CheckService(UserCode, UserPass) != "OK") { return "CheckUser"; }

            // One DataBase instance carries the connection and the transaction for every insert
            // and every lookup below.
            string ConnStr = getConnString("GALVOTO");
            DataBase db = new DataBase(ConnStr);
            
            try
            {
                db.OpenConnection();
                // Everything after this point shares the transaction, so nothing is kept unless
                // execution reaches CommitTransaction at the end.
                db.BeginTransaction(IsolationLevel.ReadUncommitted);
                                
                // These four values are filled from the last header that was inserted and are used
                // only to build the notification mail.
                string supplierName = "";
                string hotelName = "";
                string begDate = "";
                string endDate = "";

                // A null list throws when the foreach starts; the outer catch then rolls back and
                // returns the message.
                foreach (SeldarioBaslik SeldarioBaslik in SeldarioBaslikParam)
                {
                    // The batch inserts the header and then selects SCOPE_IDENTITY(), so the
                    // identity of this insert comes back as a one-row DataTable. SendDate is set
                    // by the server, and CompDate and Completed always start as NULL and 0.
                    string sqlMasterSELDARIO = " insert into SeldarioHotContHeader (SupplierName,Hotel,HotelName,Operator,OperatorName,Season,BegDate,EndDate,Currency,PriceOpt,SendDate,CompDate,Completed,ResBegDate,ResEndDate,SpoNr,PriceType,Day1,Day2,Remark,WeekendDays) " +
                                          " Values (@SupplierName,@Hotel,@HotelName,@Operator,@OperatorName,@Season,@BegDate,@EndDate,@Currency,@PriceOpt,GETDATE(),Null,0,@ResBegDate,@ResEndDate,@SpoNr,@PriceType,@Day1,@Day2,@Remark,@WeekendDays) " +
                                          " Select SCOPE_IDENTITY() as RecID ";

                    try
                    {
                        DataTable dtSELDARIO = db.ExecuteDataTable(sqlMasterSELDARIO,
                                                            new DataBaseParameter("@SupplierName", SeldarioBaslik.SupplierName),
                                                            new DataBaseParameter("@Hotel", SeldarioBaslik.Hotel),
                                                            new DataBaseParameter("@HotelName", SeldarioBaslik.HotelName),
                                                            new DataBaseParameter("@Operator", SeldarioBaslik.Operator),
                                                            new DataBaseParameter("@OperatorName", SeldarioBaslik.OperatorName),
                                                            new DataBaseParameter("@Season", SeldarioBaslik.Season),
                                                            new DataBaseParameter("@BegDate", SeldarioBaslik.BegDate),
                                                            new DataBaseParameter("@EndDate", SeldarioBaslik.EndDate),
                                                            new DataBaseParameter("@Currency", SeldarioBaslik.Currency),
                                                            new DataBaseParameter("@PriceOpt", SeldarioBaslik.PriceOpt),
                                                            new DataBaseParameter("@ResBegDate", SeldarioBaslik.ResBegDate),
                                                            new DataBaseParameter("@ResEndDate", SeldarioBaslik.ResEndDate),
                                                            new DataBaseParameter("@SpoNr", SeldarioBaslik.SpoNr),
                                                            new DataBaseParameter("@PriceType", SeldarioBaslik.PriceType),
                                                            new DataBaseParameter("@Day1", SeldarioBaslik.Day1),
                                                            new DataBaseParameter("@Day2", SeldarioBaslik.Day2),
                                                            new DataBaseParameter("@Remark", SeldarioBaslik.Remark),
                                                            new DataBaseParameter("@WeekendDays", SeldarioBaslik.WeekendDays)
                                                             );

                        // MasRecID is a class member, not a local, and each header overwrites it.
                        // With two headers that get identities 10 and 11, every price, child and
                        // occupancy row below is stored with MasRecID 11.
                        MasRecID = Convert.ToInt32(dtSELDARIO.Rows[0][0].ToString());
                        supplierName = SeldarioBaslik.SupplierName;
                        hotelName = SeldarioBaslik.HotelName;
                        // The dates are reformatted as dd.MM.yyyy for the mail text only. If
                        // Convert.ToDateTime cannot parse a value, the inner catch rolls back even
                        // though the insert itself succeeded.
                        begDate = Convert.ToDateTime(SeldarioBaslik.BegDate).ToString("dd.MM.yyyy");
                        endDate = Convert.ToDateTime(SeldarioBaslik.EndDate).ToString("dd.MM.yyyy");
                    }
                    catch (Exception ex)
                    {
                        // Returning from inside the try still runs the finally block, so the
                        // connection is closed on this path too.
                        db.RollBackTransaction();
                        return (ex.Message);
                    }
                }


               // Room and board price rows are each inserted under the header identity held in
               // MasRecID.
               foreach (SeldarioOdaFiy SeldarioOdaFiy in OdaFiyParam)
                {
                    // Price, occupancy-limit and weekend columns are stored per room, board and
                    // period, next to ReviseNo and ReviseDate from the caller.
                    string sqlDtySELDARIO = " insert into SeldarioHotCont (MasRecID,Accom,AccomName,Room,RoomName,Board,BoardName,Period,BegDate,EndDate,PerType,Adult,ExtBed,SalePer," +
                                      " BoardPrice,WeekendPrice,PriceType,ChdRefAccom,ChdRefRoom,ReviseNo,ReviseDate," +
                                      " Pax,MinAdl,MaxAdl,MaxChd,MaxPax,WeekendPriceEBed) " +
                                      " Values (@MasRecID,@Accom,@AccomName,@Room,@RoomName,@Board,@BoardName,@Period,@BegDate,@EndDate,@PerType,@Adult,@ExtBed,@SalePer," +
                                      " @BoardPrice,@WeekendPrice,@PriceType,@ChdRefAccom,@ChdRefRoom,@ReviseNo,@ReviseDate," +
                                      " @Pax,@MinAdl,@MaxAdl,@MaxChd,@MaxPax,@WeekendPriceEBed) ";

                    try
                    {
                        // Fields that use -1 as a "no value" marker are sent as DBNull. Adult = -1
                        // is stored as NULL and Adult = 0 as 0. SalePer is tested with != -1, so a
                        // SalePer of -5 is stored as -5, while an Adult of -5 becomes NULL.
                        db.ExecuteNoneQuery(sqlDtySELDARIO,
                            new DataBaseParameter("@MasRecID", MasRecID),
                            new DataBaseParameter("@Accom", SeldarioOdaFiy.Accom),
                            new DataBaseParameter("@AccomName", SeldarioOdaFiy.AccomName),
                            new DataBaseParameter("@Room", SeldarioOdaFiy.Room),
                            new DataBaseParameter("@RoomName", SeldarioOdaFiy.RoomName),
                            new DataBaseParameter("@Board", SeldarioOdaFiy.Board),
                            new DataBaseParameter("@BoardName", SeldarioOdaFiy.BoardName),
                            new DataBaseParameter("@Period", SeldarioOdaFiy.Period),
                            new DataBaseParameter("@BegDate", SeldarioOdaFiy.BegDate),
                            new DataBaseParameter("@EndDate", SeldarioOdaFiy.EndDate),
                            new DataBaseParameter("@PerType", SeldarioOdaFiy.PerType),
                            new DataBaseParameter("@Adult", SeldarioOdaFiy.Adult > -1 ? (object)SeldarioOdaFiy.Adult : Convert.DBNull),
                            new DataBaseParameter("@ExtBed", SeldarioOdaFiy.ExtBed > -1 ? (object)SeldarioOdaFiy.ExtBed : Convert.DBNull),
                            new DataBaseParameter("@SalePer", SeldarioOdaFiy.SalePer != -1 ? (object)SeldarioOdaFiy.SalePer : Convert.DBNull),
                            new DataBaseParameter("@BoardPrice", SeldarioOdaFiy.BoardPrice > -1 ? (object)SeldarioOdaFiy.BoardPrice : Convert.DBNull),
                            new DataBaseParameter("@WeekendPrice", SeldarioOdaFiy.WeekendPrice > -1 ? (object)SeldarioOdaFiy.WeekendPrice : Convert.DBNull),
                            new DataBaseParameter("@PriceType", SeldarioOdaFiy.PriceType),
                            new DataBaseParameter("@ChdRefAccom", SeldarioOdaFiy.ChdRefAccom),
                            new DataBaseParameter("@ChdRefRoom", SeldarioOdaFiy.ChdRefRoom),
                            new DataBaseParameter("@ReviseNo", SeldarioOdaFiy.ReviseNo),
                            new DataBaseParameter("@ReviseDate", SeldarioOdaFiy.ReviseDate),
                            new DataBaseParameter("@Pax", SeldarioOdaFiy.Pax),
                            new DataBaseParameter("@MinAdl", SeldarioOdaFiy.MinAdl),
                            new DataBaseParameter("@MaxAdl", SeldarioOdaFiy.MaxAdl),
                            new DataBaseParameter("@MaxChd", SeldarioOdaFiy.MaxChd),
                            new DataBaseParameter("@MaxPax", SeldarioOdaFiy.MaxPax),
                            new DataBaseParameter("@WeekendPriceEBed", SeldarioOdaFiy.WeekendPriceEBed > -1 ? (object)SeldarioOdaFiy.WeekendPriceEBed : Convert.DBNull));
                            
                    }
                    catch (Exception ex)
                    {
                        // One failing price row undoes the header and every row already written in
                        // this call.
                        db.RollBackTransaction();
                        return (ex.Message);
                    }
                }


                // Child price rows allow up to four child bands (C1 to C4), each with an age
                // range, a percentage, a price and a weekend price.
                foreach (SeldarioCocFiy SeldarioCocFiy in CocFiyParam)
                {
                    string sqlChdSELDARIO = " insert into SeldarioHotContChd (MasRecID,Period,BegDate,EndDate,PerType,Adl,Accom,Room,Board,ReviseNo,ReviseDate," +
                                            " C1Age1,C1Age2,C1Per,C1Price,C2Age1,C2Age2,C2Per,C2Price,C3Age1,C3Age2,C3Per,C3Price,C4Age1,C4Age2,C4Per,C4Price," +
                                            " C1WeekendPrice,C2WeekendPrice,C3WeekendPrice,C4WeekendPrice) " +
                                             " Values (@MasRecID,@Period,@BegDate,@EndDate,@PerType,@Adl,@Accom,@Room,@Board,@ReviseNo,@ReviseDate," +
                                            " @C1Age1,@C1Age2,@C1Per,@C1Price,@C2Age1,@C2Age2,@C2Per,@C2Price,@C3Age1,@C3Age2,@C3Per,@C3Price,@C4Age1,@C4Age2,@C4Per,@C4Price," +
                                            " @C1WeekendPrice,@C2WeekendPrice,@C3WeekendPrice,@C4WeekendPrice) ";
                    try
                    {
                        // A date that is not later than ten years before today is stored as NULL.
                        // For example, an unset DateTime (DateTime.MinValue) is stored as NULL,
                        // not as its year-one value. Every band field uses the same -1 to NULL
                        // rule as the room prices.
                        db.ExecuteNoneQuery(sqlChdSELDARIO,
                            new DataBaseParameter("@MasRecID", MasRecID),
                            new DataBaseParameter("@Period", SeldarioCocFiy.Period),
                            new DataBaseParameter("@BegDate", SeldarioCocFiy.BegDate > DateTime.Today.AddYears(-10) ? (object)SeldarioCocFiy.BegDate : Convert.DBNull),
                            new DataBaseParameter("@EndDate", SeldarioCocFiy.EndDate > DateTime.Today.AddYears(-10) ? (object)SeldarioCocFiy.EndDate : Convert.DBNull),
                            new DataBaseParameter("@PerType", SeldarioCocFiy.PerType),
                            new DataBaseParameter("@Adl", SeldarioCocFiy.Adl),
                            new DataBaseParameter("@Accom", SeldarioCocFiy.Accom),
                            new DataBaseParameter("@Room", SeldarioCocFiy.Room),
                            new DataBaseParameter("@Board", SeldarioCocFiy.Board),
                            new DataBaseParameter("@ReviseNo", SeldarioCocFiy.ReviseNo),
                            new DataBaseParameter("@ReviseDate", SeldarioCocFiy.ReviseDate),
                            new DataBaseParameter("@C1Age1", SeldarioCocFiy.C1Age1 > -1 ? (object)SeldarioCocFiy.C1Age1 : Convert.DBNull),
                            new DataBaseParameter("@C1Age2", SeldarioCocFiy.C1Age2 > -1 ? (object)SeldarioCocFiy.C1Age2 : Convert.DBNull),
                            new DataBaseParameter("@C1Per", SeldarioCocFiy.C1Per > -1 ? (object)SeldarioCocFiy.C1Per : Convert.DBNull),
                            new DataBaseParameter("@C1Price", SeldarioCocFiy.C1Price > -1 ? (object)SeldarioCocFiy.C1Price : Convert.DBNull),
                            new DataBaseParameter("@C1WeekendPrice", SeldarioCocFiy.C1WeekendPrice > -1 ? (object)SeldarioCocFiy.C1WeekendPrice : Convert.DBNull),
                            new DataBaseParameter("@C2Age1", SeldarioCocFiy.C2Age1 > -1 ? (object)SeldarioCocFiy.C2Age1 : Convert.DBNull),
                            new DataBaseParameter("@C2Age2", SeldarioCocFiy.C2Age2 > -1 ? (object)SeldarioCocFiy.C2Age2 : Convert.DBNull),
                            new DataBaseParameter("@C2Per", SeldarioCocFiy.C2Per > -1 ? (object)SeldarioCocFiy.C2Per : Convert.DBNull),
                            new DataBaseParameter("@C2Price", SeldarioCocFiy.C2Price > -1 ? (object)SeldarioCocFiy.C2Price : Convert.DBNull),
                            new DataBaseParameter("@C2WeekendPrice", SeldarioCocFiy.C2WeekendPrice > -1 ? (object)SeldarioCocFiy.C2WeekendPrice : Convert.DBNull),
                            new DataBaseParameter("@C3Age1", SeldarioCocFiy.C3Age1 > -1 ? (object)SeldarioCocFiy.C3Age1 : Convert.DBNull),
                            new DataBaseParameter("@C3Age2", SeldarioCocFiy.C3Age2 > -1 ? (object)SeldarioCocFiy.C3Age2 : Convert.DBNull),
                            new DataBaseParameter("@C3Per", SeldarioCocFiy.C3Per > -1 ? (object)SeldarioCocFiy.C3Per : Convert.DBNull),
                            new DataBaseParameter("@C3Price", SeldarioCocFiy.C3Price > -1 ? (object)SeldarioCocFiy.C3Price : Convert.DBNull),
                            new DataBaseParameter("@C3WeekendPrice", SeldarioCocFiy.C3WeekendPrice > -1 ? (object)SeldarioCocFiy.C3WeekendPrice : Convert.DBNull),
                            new DataBaseParameter("@C4Age1", SeldarioCocFiy.C4Age1 > -1 ? (object)SeldarioCocFiy.C4Age1 : Convert.DBNull),
                            new DataBaseParameter("@C4Age2", SeldarioCocFiy.C4Age2 > -1 ? (object)SeldarioCocFiy.C4Age2 : Convert.DBNull),
                            new DataBaseParameter("@C4Per", SeldarioCocFiy.C4Per > -1 ? (object)SeldarioCocFiy.C4Per : Convert.DBNull),
                            new DataBaseParameter("@C4Price", SeldarioCocFiy.C4Price > -1 ? (object)SeldarioCocFiy.C4Price : Convert.DBNull),
                            new DataBaseParameter("@C4WeekendPrice", SeldarioCocFiy.C4WeekendPrice > -1 ? (object)SeldarioCocFiy.C4WeekendPrice : Convert.DBNull));

                    }
                    catch (Exception ex)
                    {
                        // As in the other loops, the transaction is rolled back and the exception
                        // text becomes the method result.
                        db.RollBackTransaction();
                        return (ex.Message);
                    }
                }


               // Occupancy rows record adults, children and infants per hotel, room and
               // accommodation, linked through the same MasRecID.
               foreach (OtelOdaDty OtelOdaDty in OtelOdaDtyParam)
                {
                    string sqlAccomPaxSELDARIO = " insert into SeldarioHotContAccomPax (MasRecID,Hotel,Room,Accom,Adl,Chd,Inf) " +
                                      " Values (@MasRecID,@Hotel,@Room,@Accom,@Adl,@Chd,@Inf) ";

                    try
                    {
                        db.ExecuteNoneQuery(sqlAccomPaxSELDARIO,
                            new DataBaseParameter("@MasRecID", MasRecID),
                            new DataBaseParameter("@Hotel", OtelOdaDty.Hotel),
                            new DataBaseParameter("@Room", OtelOdaDty.Room),
                            new DataBaseParameter("@Accom", OtelOdaDty.Accom),
                            new DataBaseParameter("@Adl", OtelOdaDty.Adl),
                            new DataBaseParameter("@Chd", OtelOdaDty.Chd),
                            new DataBaseParameter("@Inf", OtelOdaDty.Inf));

                    }
                    catch (Exception ex)
                    {
                        db.RollBackTransaction();
                        // Unlike the other loops, this error result appends db.QueryString to the
                        // exception message, joined by " _ ".
                        return (ex.Message + " _ " + db.QueryString);
                    }
                }

                #region Send New Spo Mail
                // Any exception in the mail section is caught and dropped. An empty lookup table,
                // where Rows[0] throws, or an SMTP failure therefore only skips the mail, and the
                // contract is still committed.
                try
                {
                    // These lookups run on the open transaction connection; the NOLOCK hints keep
                    // the reads from waiting on locks.
                    string SystemAdminMailSql = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable dtSystemAdminMail = db.ExecuteDataTable(SystemAdminMailSql);
                    string SystemAdminMail = dtSystemAdminMail.Rows[0]["SystemAdminMails"].ToString();

                    // Unlike the query above, IsNull(Market,'') also matches a row whose Market is
                    // NULL.
                    string CustomRegIDsql = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                    DataTable CustomRegIDdt = db.ExecuteDataTable(CustomRegIDsql);
                    string CustomRegID = CustomRegIDdt.Rows[0][0].ToString();

                    // For one specific CustomRegID value, the admin addresses are replaced by the
                    // email2 of the Supplier row whose dbo.IsEmpty(HandlingSupplier,Code) matches
                    // the caller's UserCode. If no supplier row matches, Rows[0] throws and no
                    // mail is sent.
                    if (CustomRegID == "0855101")
                    {
                        string handlingEmailsql = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = @UserCode ";
                        // A null UserCode is passed as an empty string, so the parameter always
                        // has a value.
                        DataTable handlingEmailsqldt = db.ExecuteDataTable(handlingEmailsql, new DataBaseParameter("@UserCode", UserCode ?? ""));
                        SystemAdminMail = handlingEmailsqldt.Rows[0]["email2"].ToString();
                    }

                    // An empty recipient string skips the SMTP lookup and the mail.
                    if (SystemAdminMail != "")
                    {
                        string sqlSmtpAyar = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable dtSmtpAyar = db.ExecuteDataTable(sqlSmtpAyar);
                        string SMTPServer = dtSmtpAyar.Rows[0]["SMTPServer"].ToString();
                        // A blank or non-numeric SMTPPort makes Convert.ToInt32 throw, which the
                        // mail catch absorbs.
                        int SMTPPort = Convert.ToInt32(dtSmtpAyar.Rows[0]["SMTPPort"].ToString());
                        string SMTPAccount = dtSmtpAyar.Rows[0]["SMTPAccount"].ToString();
                        string SMTPPass = dtSmtpAyar.Rows[0]["SMTPPass"].ToString();
                        string SMTPauth = dtSmtpAyar.Rows[0]["SMTPauth"].ToString();

                        // A mail is built only when server, account and password are all
                        // non-empty.
                        if (SMTPServer != "" && SMTPAccount != "" && SMTPPass != "")
                        {
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel SPO</font></b></p>");
                            sb.Append("<table border=\"0\">");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            // Supplier and hotel names come from the caller and are HTML-encoded
                            // before going into the body. The dates do not need encoding because
                            // this method itself formatted them as dd.MM.yyyy.
                            sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(supplierName));
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(hotelName));
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> SPO Dates:</font></b></td>");
                            sb.AppendFormat("<td><b>{0} - {1}</b></td>", begDate, endDate);
                            sb.Append("</tr>");
                            sb.Append("</table>");
                            string MailBodySend = sb.ToString();
                            string MailSubject = "New Hotel SPO for " + hotelName;
                            // A semicolon-separated address list becomes a comma-separated one
                            // before it is passed to Mail.SendMail. For example, "a;b" becomes
                            // "a,b".
                            SystemAdminMail = SystemAdminMail.Replace(';', ',');
                            // For one CustomRegID value the body is built but never sent.
                            if (CustomRegID != "0970801")
                            {
                                // The SMTP account is used as the sender, and the mail goes out
                                // before the commit, so it is already sent even if
                                // CommitTransaction below then fails.
                                Mail.SendMail(SMTPAccount, SystemAdminMail, MailSubject, MailBodySend, SMTPServer, SMTPPort, SMTPPass, null);
                            }
                        }
                    }
                }
                catch
                { }
                #endregion
                // The commit comes only after all four insert loops and the mail attempt; a commit
                // failure drops into the outer catch.
                db.CommitTransaction();
                return ("OK");
            }

            catch (Exception ex)
            {
                // This catch covers failures outside the per-row try blocks, such as opening the
                // connection, starting the transaction, a null parameter list, or the commit
                // itself.
                db.RollBackTransaction();
                return (ex.Message);
            }
            finally
            {
                // The connection is closed on every exit path, including the early returns from
                // the inner catch blocks.
                db.CloseConnection();
            }
        }
        
    }
}
