/*
 * Receives a batch of stop-sale records through a web method, checks the caller's credentials, and
 * writes every record inside one database transaction on the GALVOTO connection. The CustomRegID
 * read from ParamSystem picks the path for all items. For three listed values, the supplier's
 * hotel, room, board and accommodation codes are mapped to local codes and written to StopSale;
 * when a mapping fails, the item goes to SeldarioHotStopSale and a warning mail is sent. For any
 * other value, each item goes straight to SeldarioHotStopSale and a notification mail is tried.
 * All inserts commit together after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using WELTAZO;
using System.Data;
using System.Net.Mail;

namespace ObleDor
{
    public partial class Service1 : System.Web.Services.WebService
    {


        /// <summary>
        /// Returns "CheckUser" when the credentials fail, "OK" after the commit, or an exception
        /// message after a rollback. All inserts share one transaction, so a failure keeps no
        /// record of the batch.
        /// </summary>
        [WebMethod]
        public string StopSaleSend(List<StopSaleList> StopSaleParam, string UserCode, string UserPass)
        {
            // Credentials are checked before any connection opens, so a rejected caller never
            // touches the database.
            if (CheckService(UserCode, UserPass) != "OK")
            { return "CheckUser"; }

            string conStr = getConnString("GALVOTO");
            DataBase dDataBase = new DataBase(conStr);

            // Everything up to the commit runs inside this try, so any exception not handled in
            // the loop ends here and rolls back every record written so far.
            try
            {
                dDataBase.OpenConnection();
                // ReadUncommitted matches the NOLOCK hints on the lookups. The inserts for every
                // list item share this single transaction.
                dDataBase.BeginTransaction(IsolationLevel.ReadUncommitted);

                // IsNull folds a NULL Market into '', so the empty-market row is found whether
                // Market is NULL or blank.
                string strSQL = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                DataTable dtCustomRegID = dDataBase.ExecuteDataTable(strSQL);
                // Rows[0] throws when no such row exists. That exception is caught below, which
                // rolls back and returns the message.
                string CustomRegID = dtCustomRegID.Rows[0][0].ToString();

                // CustomRegID is read once and applies to all items. An empty list writes nothing
                // and still commits and returns "OK".
                foreach (StopSaleList Params in StopSaleParam)
                {
                    // Only these three CustomRegID values take the mapping path; every other value
                    // uses the else branch at the bottom.
                    if (CustomRegID == "0970801" || CustomRegID == "1210601" || CustomRegID == "1324401")
                    {
                        // isSend and Comment record lookup failures. Each failing lookup
                        // overwrites Comment, so the mail shows only the last failure. For
                        // example, an unknown room and an unknown board leave Comment holding the
                        // board message.
                        bool isSend = true;
                        string Comment = "", sHotel = "", sRoom = "", sBoard = "", sAccom = "";
                        // A value of -1 means no allotment type, and it becomes a database NULL in
                        // the StopSale insert.
                        int sAllotType = -1;
                        // Single quotes are doubled to keep the code inside the SQL literal, and a
                        // null Hotel is looked up as an empty code. A hotel that is not found
                        // leaves sHotel empty, which on its own sends the item to
                        // SeldarioHotStopSale.
                        strSQL = "Select Hotel2 from piHotel (NOLOCK) Where Hotel = '" + (Params.Hotel ?? "").Replace("'", "''") + "' ";
                        DataTable dt = dDataBase.ExecuteDataTable(strSQL);
                        if (dt.Rows.Count > 0) { sHotel = dt.Rows[0][0].ToString(); }
                        else { Comment = "Hotel code not found. Please Check."; isSend = false; }

                        // An empty Room skips the lookup and leaves sRoom empty in StopSale. A
                        // null Room is not equal to "" and so is looked up as an empty code.
                        if (Params.Room != "")
                        {
                            strSQL = "Select Room2 from piRoom (NOLOCK) Where Room = '" + (Params.Room ?? "").Replace("'", "''") + "' ";
                            dt = dDataBase.ExecuteDataTable(strSQL);
                            if (dt.Rows.Count > 0) { sRoom = dt.Rows[0][0].ToString(); }
                            else { Comment = "Room code not found. Please Check."; isSend = false; }
                        }
                        // Board follows the same rule as Room: an empty value skips the lookup,
                        // and an unknown one marks the item as not sendable.
                        if (Params.Board != "")
                        {
                            strSQL = "Select Board2 from piBoard (NOLOCK) Where Board = '" + (Params.Board ?? "").Replace("'", "''") + "' ";
                            dt = dDataBase.ExecuteDataTable(strSQL);
                            if (dt.Rows.Count > 0) { sBoard = dt.Rows[0][0].ToString(); }
                            else { Comment = "Board code not found. Please Check."; isSend = false; }
                        }

                        // Accom is mapped through piRoom as well, matched on its Accom column.
                        if (Params.Accom != "")
                        {
                            strSQL = "Select Accom2 from piRoom (NOLOCK) Where Accom = '" + (Params.Accom ?? "").Replace("'", "''") + "' ";
                            dt = dDataBase.ExecuteDataTable(strSQL);
                            if (dt.Rows.Count > 0) { sAccom = dt.Rows[0][0].ToString(); }
                            else { Comment = "Accom code not found. Please Check."; isSend = false; }
                        }

                        // When both Room and Accom are given, the pair must exist together in
                        // piRoom, and its Accom2 and Room2 replace the values from the separate
                        // lookups. A failure here reports the room message even when the room
                        // exists on its own.
                        if (Params.Room != "" && Params.Accom != "")
                        {
                            strSQL = "Select Accom2,Room2 from piRoom (NOLOCK) Where Accom = '" + (Params.Accom ?? "").Replace("'", "''") + "' and Room = '" + (Params.Room ?? "").Replace("'", "''") + "' ";
                            dt = dDataBase.ExecuteDataTable(strSQL);
                            if (dt.Rows.Count > 0) { sAccom = dt.Rows[0][0].ToString(); sRoom = dt.Rows[0][1].ToString(); }
                            else { Comment = "Room code not found. Please Check."; isSend = false; }
                        }

                        // StopSale is written only when the hotel mapped and every requested
                        // lookup succeeded. Anything else goes to SeldarioHotStopSale for manual
                        // import.
                        if (sHotel != "" && isSend != false)
                        {
                            // Only GarChk "N" sets allotment type 2. Any other value, null
                            // included, leaves -1 and stores NULL.
                            if (Params.GarChk == "N")
                            { sAllotType = 2; }
                            string strSQLInsert = string.Empty;
                            // The first two CustomRegID values insert without ValidOnlyHotel,
                            // while the third adds it with 0. The other columns and values are the
                            // same in both texts.
                            if (CustomRegID == "0970801" || CustomRegID == "1210601")
                            {
                                strSQLInsert = @" insert into StopSale (Hotel,Room,Accom,Board,Market,Agency,BegDate,EndDate,Supplier,Explanation,PubDate,Status,DispMsg,MayIgnore,PriceListNo,AppType,Location,AllotType,CrtDate,CrtUser,ChgDate,ChgUser,ForTV,ForB2B,ForB2C,Resource,MinNight,MaxNight,FromCity,HotelCat)
                                                Values (@Hotel,@Room,@Accom,@Board,'','',@BegDate,@EndDate,'',@Explanation,@PubDate,'Y','','N',NULL,@AppType,NULL,@AllotType,GetDate(),'ADMIN',NULL,'',1,1,1,1,NULL,NULL,NULL,NULL) ";
                            }
                            else
                            {
                                strSQLInsert = @" insert into StopSale (Hotel,Room,Accom,Board,Market,Agency,BegDate,EndDate,Supplier,Explanation,PubDate,Status,DispMsg,MayIgnore,PriceListNo,AppType,Location,AllotType,CrtDate,CrtUser,ChgDate,ChgUser,ForTV,ForB2B,ForB2C,Resource,MinNight,MaxNight,FromCity,HotelCat,ValidOnlyHotel)
                                                Values (@Hotel,@Room,@Accom,@Board,'','',@BegDate,@EndDate,'',@Explanation,@PubDate,'Y','','N',NULL,@AppType,NULL,@AllotType,GetDate(),'ADMIN',NULL,'',1,1,1,1,NULL,NULL,NULL,NULL,0) ";
                            }
                            // Values are passed as parameters rather than concatenated into the
                            // SQL. Remark is cut to its first 100 characters, so a 130-character
                            // remark keeps characters 0 to 99. A null Remark throws here and rolls
                            // back the batch.
                            dDataBase.ExecuteNoneQuery(strSQLInsert, new DataBaseParameter[] {
                                    new DataBaseParameter("@Hotel", sHotel),
                                    new DataBaseParameter("@Room", sRoom),
                                    new DataBaseParameter("@Accom", sAccom),
                                    new DataBaseParameter("@Board", sBoard),
                                    new DataBaseParameter("@BegDate",Params.BegDate),
                                    new DataBaseParameter("@EndDate",Params.EndDate),
                                    new DataBaseParameter("@Explanation",Params.Remark.Length > 100 ? Params.Remark.Substring(0,100):Params.Remark),
                                    new DataBaseParameter("@PubDate",Params.PubDate),
                                    new DataBaseParameter("@AllotType", sAllotType > -1 ? sAllotType : System.Convert.DBNull),
                                    new DataBaseParameter("@AppType", Params.AppType)
                                });
                        }
                        else
                        {
                            // The fallback row stores the supplier's own codes and names unmapped,
                            // GarChk as given, Completed 0 and SendDate from the server clock, so
                            // the item can be imported by hand.
                            strSQL = " insert into SeldarioHotStopSale (SeldarioHotel, SeldarioHotelName, SeldarioTurop, SeldarioTuropName, SeldarioRoom, SeldarioRoomName, SeldarioBoard, SeldarioBoardName, SeldarioAccom, SeldarioAccomName, BegDate, EndDate, PubDate, Remark, Completed, SendDate, AllotTypeChk, SupplierName, AppType)  Values (@SeldarioHotel, @SeldarioHotelName, @SeldarioTurop, @SeldarioTuropName, @SeldarioRoom, @SeldarioRoomName, @SeldarioBoard, @SeldarioBoardName, @SeldarioAccom, @SeldarioAccomName, @BegDate, @EndDate, @PubDate, @Remark, 0, GetDate(),@AllotTypeChk, @SupplierName, @AppType) ";

                            dDataBase.ExecuteNoneQuery(strSQL, new DataBaseParameter[] {
                                new DataBaseParameter("@SeldarioHotel", Params.Hotel),
                                new DataBaseParameter("@SeldarioHotelName", Params.HotelName),
                                new DataBaseParameter("@SeldarioTurop", Params.Turop),
                                new DataBaseParameter("@SeldarioTuropName", Params.TuropName),
                                new DataBaseParameter("@SeldarioRoom", Params.Room),
                                new DataBaseParameter("@SeldarioRoomName", Params.RoomName),
                                new DataBaseParameter("@SeldarioBoard", Params.Board),
                                new DataBaseParameter("@SeldarioBoardName", Params.BoardName),
                                new DataBaseParameter("@SeldarioAccom", Params.Accom),
                                new DataBaseParameter("@SeldarioAccomName", Params.AccomName),

                                new DataBaseParameter("@BegDate", Params.BegDate),
                                new DataBaseParameter("@EndDate", Params.EndDate),
                                new DataBaseParameter("@PubDate", Params.PubDate),
                                new DataBaseParameter("@Remark", Params.Remark.Length > 100 ? Params.Remark.Substring(0,100):Params.Remark),
                                new DataBaseParameter("@AllotTypeChk", Params.GarChk),
                                new DataBaseParameter("@SupplierName", Params.SupplierName),
                                new DataBaseParameter("@AppType", Params.AppType)
                            });
                        }

                        // Müşteri StopSale Mail Gönderme
                        strSQL = "Select SejourImportNotificationMails from ParamSystem (NOLOCK) Where Market = ''";
                        // This query filters on Market = '' without IsNull. If no row matches,
                        // Rows[0] throws, and nothing in this branch catches it before the outer
                        // handler, so the whole batch rolls back.
                        dt = dDataBase.ExecuteDataTable(strSQL);
                        string Emails = dt.Rows[0]["SejourImportNotificationMails"].ToString();

                        // The body is built for every item but sent only when Comment is set. The
                        // banner line depends on CustomRegID.
                        StringBuilder sb = new StringBuilder();
                        if (CustomRegID == "0970801")
                        { sb.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Stop Sale - NORTHSTAR</font></b></p>"); }
                        if (CustomRegID == "1210601")
                        { sb.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Stop Sale - BLUEWAVE</font></b></p>"); }
                        if (CustomRegID == "1324401")
                        { sb.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Stop Sale - Suncrest</font></b></p>"); }

                        // When a lookup failed, a manual-import notice is placed ahead of the
                        // table.
                        if (Comment != "")
                        { sb.AppendFormat("<td><b>{0}</b></td>", "Stop Sale cannot be imported automatically, please import manually."); sb.Append("<tr style='height:5px'><td></td><td></td></tr>"); }
                        sb.Append("<table border=\"0\">");
                        sb.Append("<tr>");
                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                        // Supplier-provided names are HTML-encoded before going into the body.
                        // Comment is not encoded, because it only ever holds the fixed messages
                        // above.
                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.HotelName));
                        sb.Append("</tr>");
                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                        sb.Append("<tr>");
                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Room :</font></b></td>");
                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.RoomName));
                        sb.Append("</tr>");
                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                        sb.Append("<tr>");
                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Board :</font></b></td>");
                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.BoardName));
                        sb.Append("</tr>");
                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                        sb.Append("<tr>");
                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Accomodation :</font></b></td>");
                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.AccomName));
                        sb.Append("</tr>");
                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                        sb.Append("<tr>");
                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Stop Sale Dates:</font></b></td>");
                        // Convert.ToDateTime parses the dates, which print as dd.MM.yyyy; day 5 of
                        // month 7 prints as 05.07 followed by the four-digit year. A value it
                        // cannot convert throws and rolls back the batch.
                        sb.AppendFormat("<td><b>{0} - {1}</b></td>", (System.Convert.ToDateTime(Params.BegDate).ToString("dd.MM.yyyy")), (System.Convert.ToDateTime(Params.EndDate).ToString("dd.MM.yyyy")));
                        sb.Append("</tr>");
                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                        sb.Append("<tr>");
                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Remark :</font></b></td>");
                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.Remark));
                        sb.Append("</tr>");
                        if (Comment != "")
                        {
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> WARNING :</font></b></td>");
                            sb.AppendFormat("<td><b>{0}</b></td>", (Comment));
                            sb.Append("</tr>");
                        }
                        sb.Append("</table>");
                        string Message = sb.ToString();
                        string Subject = "New Stop Sale for " + Params.HotelName;
                        // Recipient lists stored with semicolons are turned into comma-separated
                        // form, so "a;b" becomes "a,b".
                        Emails = Emails.Replace(';', ',');
                        if (Comment != "")
                        {
                            // Mail goes out only for items that failed a lookup, through a fixed
                            // server and port rather than the ParamSystem SMTP settings. It is
                            // sent before the commit, so a later failure can roll back the row
                            // that an already-sent mail describes.
                            Mail.SendMail("noreply@stopsale-mailer.example", Emails, Subject, Message, "alternativesmtp.myhosting.com", 587, "SMTP_PASSWORD", null);
                        }
                    }
                    else
                    {
                        // For every other CustomRegID, each item is stored unmapped for manual
                        // import. Here Remark is stored in full and not cut to 100 characters.
                        strSQL = " insert into SeldarioHotStopSale (SeldarioHotel, SeldarioHotelName, SeldarioTurop, SeldarioTuropName, SeldarioRoom, SeldarioRoomName, SeldarioBoard, SeldarioBoardName, SeldarioAccom, SeldarioAccomName, BegDate, EndDate, PubDate, Remark, Completed, SendDate, AllotTypeChk, SupplierName, AppType)  Values (@SeldarioHotel, @SeldarioHotelName, @SeldarioTurop, @SeldarioTuropName, @SeldarioRoom, @SeldarioRoomName, @SeldarioBoard, @SeldarioBoardName, @SeldarioAccom, @SeldarioAccomName, @BegDate, @EndDate, @PubDate, @Remark, 0, GetDate(),@AllotTypeChk, @SupplierName, @AppType) ";

                        // Only a failed insert stops the loop: it rolls back, returns the message
                        // and leaves later items unprocessed.
                        try
                        {
                            dDataBase.ExecuteNoneQuery(strSQL, new DataBaseParameter[] {
                                    new DataBaseParameter("@SeldarioHotel", Params.Hotel),
                                    new DataBaseParameter("@SeldarioHotelName", Params.HotelName),
                                    new DataBaseParameter("@SeldarioTurop", Params.Turop),
                                    new DataBaseParameter("@SeldarioTuropName", Params.TuropName),
                                    new DataBaseParameter("@SeldarioRoom", Params.Room),
                                    new DataBaseParameter("@SeldarioRoomName", Params.RoomName),
                                    new DataBaseParameter("@SeldarioBoard", Params.Board),
                                    new DataBaseParameter("@SeldarioBoardName", Params.BoardName),
                                    new DataBaseParameter("@SeldarioAccom", Params.Accom),
                                    new DataBaseParameter("@SeldarioAccomName", Params.AccomName),

                                    new DataBaseParameter("@BegDate", Params.BegDate),
                                    new DataBaseParameter("@EndDate", Params.EndDate),
                                    new DataBaseParameter("@PubDate", Params.PubDate),
                                    new DataBaseParameter("@Remark", Params.Remark),
                                    new DataBaseParameter("@AllotTypeChk", Params.GarChk),
                                    new DataBaseParameter("@SupplierName", Params.SupplierName),
                                    new DataBaseParameter("@AppType", Params.AppType)
                                });

                            #region Müşteri StopSale Mail Gönderme

                            // The whole mail step is best effort. The empty catch below ignores
                            // any failure, so a mail problem never affects the insert or the
                            // commit.
                            try
                            {
                                strSQL = "Select SejourImportNotificationMails from ParamSystem (NOLOCK) Where Market = ''";
                                DataTable dt = dDataBase.ExecuteDataTable(strSQL);
                                string Emails = dt.Rows[0]["SejourImportNotificationMails"].ToString();

                                // For this one CustomRegID, the ParamSystem recipients are
                                // replaced by the email2 of the Supplier row matched against
                                // UserCode. If no row matches, Rows[0] throws, and through the
                                // empty catch that means no mail is sent.
                                if (CustomRegID == "0855101")
                                {
                                    string strEmailSQL = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = '" + (UserCode ?? "").Replace("'", "''") + "' ";
                                    DataTable dtEmail = dDataBase.ExecuteDataTable(strEmailSQL);
                                    Emails = dtEmail.Rows[0]["email2"].ToString();
                                }

                                // An empty recipient list sends nothing.
                                if (Emails != "")
                                {
                                    strSQL = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                                    DataTable dtSMTP = dDataBase.ExecuteDataTable(strSQL);
                                    string SMTPServer = dtSMTP.Rows[0]["SMTPServer"].ToString();
                                    // Convert.ToInt32 throws on an empty or non-numeric port,
                                    // which the empty catch turns into no mail.
                                    int SMTPPortNumber = Convert.ToInt32(dtSMTP.Rows[0]["SMTPPort"].ToString());
                                    string SMTPAccount = dtSMTP.Rows[0]["SMTPAccount"].ToString();
                                    string SMTPPass = dtSMTP.Rows[0]["SMTPPass"].ToString();
                                    string SMTPauth = dtSMTP.Rows[0]["SMTPauth"].ToString();
                                    // Mail is tried only when server, account and password are all
                                    // set. SMTPAccount and SMTPPass are then passed to
                                    // Mail.SendMail along with the server and port.
                                    if (SMTPServer != "" && SMTPAccount != "" && SMTPPass != "")
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        // Uses the same layout as the mapping-branch body, but
                                        // with a plain banner and no warning row.
                                        sb.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Stop Sale</font></b></p>");
                                        sb.Append("<table border=\"0\">");
                                        sb.Append("<tr>");
                                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.HotelName));
                                        sb.Append("</tr>");
                                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                        sb.Append("<tr>");
                                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Room :</font></b></td>");
                                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.RoomName));
                                        sb.Append("</tr>");
                                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                        sb.Append("<tr>");
                                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Board :</font></b></td>");
                                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.BoardName));
                                        sb.Append("</tr>");
                                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                        sb.Append("<tr>");
                                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Accomodation :</font></b></td>");
                                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.AccomName));
                                        sb.Append("</tr>");
                                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                        sb.Append("<tr>");
                                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Stop Sale Dates:</font></b></td>");
                                        sb.AppendFormat("<td><b>{0} - {1}</b></td>", (System.Convert.ToDateTime(Params.BegDate).ToString("dd.MM.yyyy")), (System.Convert.ToDateTime(Params.EndDate).ToString("dd.MM.yyyy")));
                                        sb.Append("</tr>");
                                        sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                        sb.Append("<tr>");
                                        sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Remark :</font></b></td>");
                                        sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(Params.Remark));
                                        sb.Append("</tr>");
                                        sb.Append("</table>");
                                        string Message = sb.ToString();
                                        string Subject = "New Stop Sale for " + Params.HotelName;
                                        Emails = Emails.Replace(';', ',');
                                        Mail.SendMail(SMTPAccount, Emails, Subject, Message, SMTPServer, SMTPPortNumber, SMTPPass, null);
                                    }
                                }
                            }
                            catch
                            { }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // Rolling back here also undoes the inserts of earlier items, since
                            // they all share the transaction. The outer catch is not reached.
                            dDataBase.RollBackTransaction();
                            return ex.Message;
                        }
                    }
                }

                // Reached only when every item was handled. One commit makes all StopSale and
                // SeldarioHotStopSale rows of the batch visible at once.
                dDataBase.CommitTransaction();
                return "OK";
            }
            catch (Exception ex)
            {
                // Rolls back every insert made so far in the batch and reports the exception text
                // to the caller.
                dDataBase.RollBackTransaction();
                return ex.Message.ToString();
            }
            finally
            {
                // Runs on every exit, including the early return from the inner catch, so the
                // connection is closed after both commit and rollback.
                dDataBase.CloseConnection();
            }
        }
    }
}
