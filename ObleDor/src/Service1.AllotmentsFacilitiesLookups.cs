/*
 * Exposes web methods that first check the caller's user code and password through CheckService,
 * then either write supplier-sent batches into staging tables or read code mappings and flight
 * data back out. Every database call uses a connection built from getConnString("GALVOTO") and
 * wrapped by DataBase. The three send methods share one flow: start a read-uncommitted
 * transaction, insert one row per list item, try to mail a notice about the last item, then commit
 * and return "OK", or roll back and return the exception text. The lookup methods return an empty
 * list when the credentials fail and otherwise copy each result row into the list. A reflection
 * helper fills an object's public fields from a DataRow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Reflection;
using WELTAZO;
using System.Text;

namespace ObleDor
{
    public partial class Service1 : System.Web.Services.WebService
    {
        /// <summary>
        /// Stores a batch of allotment rows in SeldarioHotAllotExt within one transaction. It
        /// returns "CheckUser" when CheckService rejects the credentials, "OK" after the commit, or
        /// the exception message after a rollback. Each inserted row gets Completed = 0 and NULL in
        /// CompDate, CompUser and CompRemark, so a row written here starts out not completed.
        /// </summary>
        [WebMethod]
        public string AllotmentSend(List<AllotmentList> AllotmentParam, string UserCode, string UserPass)
        {
            string ConnString;
            // Credentials are checked before the connection object is even built, so a rejected
            // caller never reaches the database.
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }
            ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString);
            try
            {
                DB.OpenConnection();
                // Every insert in the loop joins this one transaction, so a failure on any item
                // also undoes the items already written in this call.
                DB.BeginTransaction(IsolationLevel.ReadUncommitted);
                // These keep the values of the last item whose insert succeeded. The notification
                // mail reports only that item, not the whole batch, and an empty list leaves them
                // as empty strings.
                string SupplierName, HotelName, PerBegDate, PerEndDate;
                SupplierName = "";
                HotelName = ""; PerBegDate = ""; PerEndDate = "";
                // Taken once before the loop, so every row of one call carries the same SendDate
                // and can be grouped by it.
                DateTime InsTime = DateTime.Now;
                string SendSql;
                // An empty list inserts nothing but still runs the mail step and returns "OK".
                foreach (AllotmentList item in AllotmentParam)
                {
                    //28/03/2013 ContType additional field
                    SendSql = " insert into SeldarioHotAllotExt (SeldarioHotel,SeldarioHotelName,SeldarioTurop,SeldarioTuropName,SeasonNr,SeldarioRoom,SeldarioRoomName,                            " +
                              "SeldarioAccom,SeldarioAccomName,SeldarioRoomRef,SeldarioRoomRefName,SeldarioAccomRef,SeldarioAccomRefName,Period,                                  " +
                              "PerBegDate,PerEndDate,AllotCount,Completed,CompDate,CompUser,SendDate,CompRemark,SupplierName,ContType) " +
                            " Values (@SeldarioHotel,@SeldarioHotelName,@SeldarioTurop,@SeldarioTuropName,@SeasonNr,@SeldarioRoom,@SeldarioRoomName,          " +
                              "@SeldarioAccom,@SeldarioAccomName,@SeldarioRoomRef,@SeldarioRoomRefName,@SeldarioAccomRef,@SeldarioAccomRefName,@Period,          " +
                              "@PerBegDate,@PerEndDate,@AllotCount,0,Null,Null,@AllotInsTime,Null,@SupplierName,@ContType)";

                    try
                    {
                        // AllotCount is stored as NULL when it is below zero. For example, -1
                        // becomes NULL, while 0 and 5 are stored as they are.
                        DB.ExecuteNoneQuery(SendSql,
                            new DataBaseParameter("@SeldarioHotel", item.SeldarioHotel),
                            new DataBaseParameter("@SeldarioHotelName", item.SeldarioHotelName),
                            new DataBaseParameter("@SeldarioTurop", item.SeldarioTurop),
                            new DataBaseParameter("@SeldarioTuropName", item.SeldarioTuropName),
                            new DataBaseParameter("@SeasonNr", item.SeasonNr),
                            new DataBaseParameter("@SeldarioRoom", item.SeldarioAccom),
                            new DataBaseParameter("@SeldarioRoomName", item.SeldarioAccomName),
                            new DataBaseParameter("@SeldarioAccom", item.SeldarioRoom),
                            new DataBaseParameter("@SeldarioAccomName", item.SeldarioRoomName),
                            new DataBaseParameter("@SeldarioRoomRef", item.SeldarioAccomRef),
                            new DataBaseParameter("@SeldarioRoomRefName", item.SeldarioAccomRefName),
                            new DataBaseParameter("@SeldarioAccomRef", item.SeldarioRoomRef),
                            new DataBaseParameter("@SeldarioAccomRefName", item.SeldarioRoomRefName),
                            new DataBaseParameter("@Period", item.Period),
                            new DataBaseParameter("@PerBegDate", item.PerBegDate),
                            new DataBaseParameter("@PerEndDate", item.PerEndDate),
                            new DataBaseParameter("@AllotCount", item.AllotCount > -1 ? item.AllotCount : Convert.DBNull),
                            new DataBaseParameter("@AllotInsTime", InsTime),
                            new DataBaseParameter("@SupplierName", item.SupplierName),
                            new DataBaseParameter("@ContType", item.ContType));
                        // Set only after the insert has succeeded, so an item that fails never
                        // reaches the mail text.
                        SupplierName = item.SupplierName;
                        HotelName = item.SeldarioHotelName;
                        // Convert.ToDateTime converts the item's dates for display as two-digit
                        // day, two-digit month and four-digit year separated by dots. A value it
                        // cannot convert throws inside this try, so the whole batch rolls back
                        // just as for a failed insert.
                        PerBegDate = Convert.ToDateTime(item.PerBegDate).ToString("dd.MM.yyyy");
                        PerEndDate = Convert.ToDateTime(item.PerEndDate).ToString("dd.MM.yyyy");
                    }
                    catch (Exception Err)
                    {
                        // Undoes the batch and returns the error text as the method's result. The
                        // finally block below still closes the connection.
                        DB.RollBackTransaction();
                        return Err.Message;
                    };
                };
                ///Email yolla
                try
                {
                    // The mail step has its own try with an empty catch. A missing ParamSystem
                    // row, a bad port value or a send error therefore only skips the mail, and the
                    // inserts are still committed below.
                    string AdminMailSql = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable AdminMailData = DB.ExecuteDataTable(AdminMailSql);
                    // Rows[0] needs a ParamSystem row for the blank market. With none, this throws
                    // and the mail is skipped.
                    string Email = AdminMailData.Rows[0]["SystemAdminMails"].ToString();

                    string CustomRegIDQuery = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                    DataTable CustomRegIDTable = DB.ExecuteDataTable(CustomRegIDQuery);
                    // Read as text from the first column of the first row and compared below
                    // against fixed values, which switch who gets the mail and whether it is sent.
                    string CustomRegID = CustomRegIDTable.Rows[0][0].ToString();
                    // For this CustomRegID, the admin addresses are replaced by the email2 column
                    // of the Supplier row whose dbo.IsEmpty(HandlingSupplier, Code) value equals
                    // the caller's UserCode.
                    if (CustomRegID == "0855101")
                    {
                        string EmailQ = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = @UserCode ";
                        DataTable EmailT = DB.ExecuteDataTable(EmailQ, new DataBaseParameter("@UserCode", UserCode));
                        // If no supplier matches, Rows[0] throws and the mail is skipped. If the
                        // matching row has an empty email2, the check below stops the mail
                        // instead.
                        Email = EmailT.Rows[0]["email2"].ToString();
                    }
                    // An empty recipient string means no SMTP settings are read and no mail is
                    // built.
                    if (Email != "")
                    {
                        string MailListSql = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable MailList = DB.ExecuteDataTable(MailListSql);
                        string SmtpServer = MailList.Rows[0]["SMTPServer"].ToString();
                        // The port is converted from its string form. An empty or non-numeric
                        // SMTPPort throws here and, like every other error in this block, only
                        // skips the mail.
                        int SmtpPort = Convert.ToInt32(MailList.Rows[0]["SMTPPort"].ToString());
                        string SmtpUser = MailList.Rows[0]["SMTPAccount"].ToString();
                        string SmtpPass = MailList.Rows[0]["SMTPPass"].ToString();
                        string Smtpauth = MailList.Rows[0]["SMTPauth"].ToString();
                        // A mail is attempted only when the server, account and password are all
                        // non-empty. The account and password are passed to Mail.SendMail together
                        // with the server and port.
                        if ((SmtpServer != "") && (SmtpUser != "") && (SmtpPass != ""))
                        {
                            // Builds a small HTML page with a centred heading and a two-column
                            // table that pairs labels with the supplier name, hotel name and date
                            // range of the last item. The values are placed into the markup as
                            // they are.
                            StringBuilder MailMessage = new StringBuilder();
                            MailMessage.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel Allotment</font></b></p>");
                            MailMessage.Append("<table border=\"0\">");
                            MailMessage.Append("<tr>");
                            MailMessage.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            MailMessage.AppendFormat("<td><b>{0}</b></td>", SupplierName);
                            MailMessage.Append("</tr>");
                            MailMessage.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            MailMessage.Append("<tr>");
                            MailMessage.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            MailMessage.AppendFormat("<td><b>{0}</b></td>", HotelName);
                            MailMessage.Append("</tr>");
                            MailMessage.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            MailMessage.Append("<tr>");
                            MailMessage.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Extra Service Dates:</font></b></td>");
                            MailMessage.AppendFormat("<td><b>{0} - {1}</b></td>", PerBegDate, PerEndDate);
                            MailMessage.Append("</tr>");
                            MailMessage.Append("</table>");
                            string MessageBody = MailMessage.ToString();
                            // The subject names only the last item's hotel, even when the batch
                            // covers several hotels.
                            string Subject = "New Hotel Allotment for " + HotelName;
                            
                            // Turns a semicolon-separated address list from the settings into a
                            // comma-separated one. For example, two addresses joined by ';' come
                            // out joined by ',' before they are passed to Mail.SendMail.
                            Email = Email.Replace(';', ',');
                            // For this CustomRegID the message is built but never sent.
                            if (CustomRegID != "0970801")
                            {
                                Mail.SendMail(SmtpUser, Email, Subject, MessageBody, SmtpServer, SmtpPort, SmtpPass);
                            }
                        }
                    }
                }
                catch (Exception Err)
                {
                }
                // The commit happens whether the mail step succeeded, failed or was skipped.
                DB.CommitTransaction();
                return "OK";
            }
            catch (Exception Err)
            {
                // Reached for failures outside the per-item inserts, such as opening the
                // connection or starting the transaction.
                DB.RollBackTransaction();
                return Err.Message;
            }
            finally
            {
                // Runs on every exit from the try, including the early return inside the loop
                // after a failed insert.
                DB.CloseConnection();
            };
        }

        /// <summary>
        /// Stores hotel facility rows in SeldarioHotFac within one transaction, tags the whole
        /// batch with a new PartNr, and then sends a notice like AllotmentSend does. It returns
        /// "CheckUser", "OK" or an exception message.
        /// </summary>
        [WebMethod]
        public string HotelFacilitySend(List<HotelFacilityList> HotelFacilityParam, string UserCode, string UserPass)
        {
            string ConnString;
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }
            ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString);
            try
            {
                DB.OpenConnection();
                // All inserts share this transaction, so a failure on any item removes the rows
                // already written in this call.
                DB.BeginTransaction(IsolationLevel.ReadUncommitted);
                string SupplierName, HotelName;
                SupplierName = "";
                HotelName = "";
                // One timestamp for the whole batch, stored in SendDate for each row.
                DateTime InsTime = DateTime.Now;
                string SendSql;
                // Yeni Part numarası elde edelim
                string PartSelect = "Select IsNull(Max(PartNr),0)+1 as MaxPartNumber From SeldarioHotFac (NOLOCK) ";
                // PartNr is one more than the highest stored value, or 1 when the table is empty.
                // For example, if the highest PartNr is 41, every row of this call gets 42. The
                // aggregate with no GROUP BY always returns exactly one row, so Rows[0] exists.
                DataTable PartNumber = DB.ExecuteDataTable(PartSelect);
                // This read happens inside the try, so a failure here is caught by the outer catch
                // and rolls back.
                int PartNr = Convert.ToInt32(PartNumber.Rows[0]["MaxPartNumber"].ToString());
                // Each item gets the same PartNr. That shared number is what ties the rows of one
                // call together.
                foreach (HotelFacilityList item in HotelFacilityParam)
                {
                    SendSql = " insert into SeldarioHotFac (SeldarioHotel,SeldarioHotelName,FacNo,FacName,Unit,Priced,DispNo,YN,Note,              " +
                              "Completed,CompDate,CompUser,SendDate,CompRemark,SupplierName,PartNr) " +
                            " Values (@SeldarioHotel,@SeldarioHotelName,@FacNo,@FacName,@Unit,@Priced,@DispNo,@YN,@Note,          " +
                              "0,Null,Null,@HotFacInsTime,Null,@SupplierName,@PartNr)";

                    try
                    {
                        // Each field of the item is bound as a parameter; the item's SeldarioUnit
                        // is written to the Unit column.
                        DB.ExecuteNoneQuery(SendSql,
                            new DataBaseParameter("@SeldarioHotel", item.SeldarioHotel),
                            new DataBaseParameter("@SeldarioHotelName", item.SeldarioHotelName),
                            new DataBaseParameter("@FacNo", item.FacNo),
                            new DataBaseParameter("@FacName", item.FacName),
                            new DataBaseParameter("@Unit", item.SeldarioUnit),
                            new DataBaseParameter("@Priced", item.Priced),
                            new DataBaseParameter("@DispNo", item.DispNo),
                            new DataBaseParameter("@YN", item.YN),
                            new DataBaseParameter("@Note", item.Note),
                            new DataBaseParameter("@HotFacInsTime", InsTime),
                            new DataBaseParameter("@SupplierName", item.SupplierName),
                            new DataBaseParameter("@PartNr", PartNr));
                    }
                    catch (Exception Err)
                    {
                        // Rolls back every row of this batch and returns the error text; the
                        // finally block still closes the connection.
                        DB.RollBackTransaction();
                        return Err.Message;
                    };
                    // Updated only after a successful insert, so the mail names the last item of
                    // the batch.
                    SupplierName = item.SupplierName;
                    HotelName = item.SeldarioHotelName;
                };
                ///Email yolla
                try
                {
                    // Uses the same recipient and SMTP lookup as AllotmentSend. Any exception in
                    // this block is swallowed and does not stop the commit below.
                    string AdminMailSql = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable AdminMailData = DB.ExecuteDataTable(AdminMailSql);
                    string Email = AdminMailData.Rows[0]["SystemAdminMails"].ToString();

                    string CustomRegIDQuery = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                    DataTable CustomRegIDTable = DB.ExecuteDataTable(CustomRegIDQuery);
                    string CustomRegID = CustomRegIDTable.Rows[0][0].ToString();
                    // For this CustomRegID, the recipient comes from the matching supplier's
                    // email2 instead of the admin list.
                    if (CustomRegID == "0855101")
                    {
                        string EmailQ = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = @UserCode ";
                        DataTable EmailT = DB.ExecuteDataTable(EmailQ, new DataBaseParameter("@UserCode", UserCode));
                        Email = EmailT.Rows[0]["email2"].ToString();
                    }
                    if (Email != "")
                    {
                        string MailListSql = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable MailList = DB.ExecuteDataTable(MailListSql);
                        string SmtpServer = MailList.Rows[0]["SMTPServer"].ToString();
                        int SmtpPort = Convert.ToInt32(MailList.Rows[0]["SMTPPort"].ToString());
                        string SmtpUser = MailList.Rows[0]["SMTPAccount"].ToString();
                        string SmtpPass = MailList.Rows[0]["SMTPPass"].ToString();
                        string Smtpauth = MailList.Rows[0]["SMTPauth"].ToString();
                        // Mail is skipped unless the server, account and password are all set.
                        if ((SmtpServer != "") && (SmtpUser != "") && (SmtpPass != ""))
                        {
                            StringBuilder MailMessage = new StringBuilder();
                            // The facility notice shows only the supplier and hotel names, with no
                            // dates.
                            MailMessage.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel Facility</font></b></p>");
                            MailMessage.Append("<table border=\"0\">");
                            MailMessage.Append("<tr>");
                            MailMessage.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            MailMessage.AppendFormat("<td><b>{0}</b></td>", SupplierName);
                            MailMessage.Append("</tr>");
                            MailMessage.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            MailMessage.Append("<tr>");
                            MailMessage.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            MailMessage.AppendFormat("<td><b>{0}</b></td>", HotelName);
                            MailMessage.Append("</tr>");
                            MailMessage.Append("</table>");
                            string MessageBody = MailMessage.ToString();
                            string Subject = "New Hotel Facility for " + HotelName;
                            Email = Email.Replace(';', ',');
                            // For this CustomRegID no mail is sent, though the body is built.
                            if (CustomRegID != "0970801")
                            {
                                Mail.SendMail(SmtpUser, Email, Subject, MessageBody, SmtpServer, SmtpPort, SmtpPass);
                            }
                        }
                    }
                }
                catch (Exception Err)
                {
                }
                // Commits the inserts whatever happened in the mail step.
                DB.CommitTransaction();
                return "OK";
            }
            catch (Exception Err)
            {
                // Covers failures before or around the loop, such as the PartNr query or opening
                // the connection.
                DB.RollBackTransaction();
                return Err.Message;
            }
            finally
            {
                // Closes the connection on every path, including the early return after a failed
                // insert.
                DB.CloseConnection();
            };
        }

        /// <summary>
        /// Follows the same flow as HotelFacilitySend but writes to SeldarioHotRoomFac, adding the
        /// room code and name to each row. Its PartNr sequence is computed from this table alone,
        /// independent of SeldarioHotFac.
        /// </summary>
        [WebMethod]
        public string HotelRoomFacilitySend(List<HotelRoomFacilityList> HotelRoomFacilityParam, string UserCode, string UserPass)
        {
            string ConnString;
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }
            ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString);
            try
            {
                DB.OpenConnection();
                // One transaction covers all room facility inserts of the call.
                DB.BeginTransaction(IsolationLevel.ReadUncommitted);
                string SupplierName, HotelName;
                SupplierName = "";
                HotelName = "";
                DateTime InsTime = DateTime.Now;
                string SendSql;
                // Yeni Part numarası elde edelim
                string PartSql = "Select IsNull(Max(PartNr),0)+1 as MaxPartNumber From SeldarioHotRoomFac (NOLOCK) ";
                // PartNr is the next number after this table's current maximum. For example, an
                // empty SeldarioHotRoomFac gives 1, and a highest value of 7 gives 8 for the whole
                // batch.
                DataTable PartNumber = DB.ExecuteDataTable(PartSql);
                int PartNr = Convert.ToInt32(PartNumber.Rows[0]["MaxPartNumber"].ToString());
                // An empty list writes no rows, so the computed PartNr is not stored, but the mail
                // step still runs and "OK" is returned.
                foreach (HotelRoomFacilityList item in HotelRoomFacilityParam)
                {
                    // GalvoToXml için değişiklik Part insert edildi
                    SendSql = " insert into SeldarioHotRoomFac (SeldarioHotel,SeldarioHotelName,FacNo,FacName,SeldarioRoom,SeldarioRoomName,Unit,Priced,DispNo,YN,Note,              " +
                              "Completed,CompDate,CompUser,SendDate,CompRemark,SupplierName,PartNr) " +
                            " Values (@SeldarioHotel,@SeldarioHotelName,@FacNo,@FacName,@SeldarioRoom,@SeldarioRoomName,@Unit,@Priced,@DispNo,@YN,@Note,          " +
                              "0,Null,Null,@HotRoomFacInsTime,Null,@SupplierName,@PartNr)";
                    try
                    {
                        // Binds the room code and name alongside the facility fields; SeldarioUnit
                        // goes to Unit, and every row gets the shared PartNr and timestamp.
                        DB.ExecuteNoneQuery(SendSql,
                            new DataBaseParameter("@SeldarioHotel", item.SeldarioHotel),
                            new DataBaseParameter("@SeldarioHotelName", item.SeldarioHotelName),
                            new DataBaseParameter("@FacNo", item.FacNo),
                            new DataBaseParameter("@FacName", item.FacName),
                            new DataBaseParameter("@SeldarioRoom", item.SeldarioRoom),
                            new DataBaseParameter("@SeldarioRoomName", item.SeldarioRoomName),
                            new DataBaseParameter("@Unit", item.SeldarioUnit),
                            new DataBaseParameter("@Priced", item.Priced),
                            new DataBaseParameter("@DispNo", item.DispNo),
                            new DataBaseParameter("@YN", item.YN),
                            new DataBaseParameter("@Note", item.Note),
                            new DataBaseParameter("@HotRoomFacInsTime", InsTime),
                            new DataBaseParameter("@SupplierName", item.SupplierName),
                            new DataBaseParameter("@PartNr", PartNr));
                    }
                    catch (Exception Err)
                    {
                        // Any failed insert undoes the whole batch and returns the error text.
                        DB.RollBackTransaction();
                        return Err.Message;
                    };
                    // Updated after each successful insert, so the mail reports the last item.
                    SupplierName = item.SupplierName;
                    HotelName = item.SeldarioHotelName;
                };
                ///Email yolla
                try
                {
                    // Same recipient resolution as the other send methods. Errors here are
                    // swallowed by the empty catch and the commit still runs.
                    string AdminMailSql = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable AdminMailData = DB.ExecuteDataTable(AdminMailSql);
                    string Email = AdminMailData.Rows[0]["SystemAdminMails"].ToString();
                    string CustomRegIDQuery = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                    DataTable CustomRegIDTable = DB.ExecuteDataTable(CustomRegIDQuery);
                    string CustomRegID = CustomRegIDTable.Rows[0][0].ToString();
                    if (CustomRegID == "0855101")
                    {
                        string EmailQ = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = @UserCode ";
                        DataTable EmailT = DB.ExecuteDataTable(EmailQ, new DataBaseParameter("@UserCode", UserCode));
                        Email = EmailT.Rows[0]["email2"].ToString();
                    }
                    if (Email != "")
                    {
                        string MailListSql = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable MailList = DB.ExecuteDataTable(MailListSql);
                        string SmtpServer = MailList.Rows[0]["SMTPServer"].ToString();
                        int SmtpPort = Convert.ToInt32(MailList.Rows[0]["SMTPPort"].ToString());
                        string SmtpUser = MailList.Rows[0]["SMTPAccount"].ToString();
                        string SmtpPass = MailList.Rows[0]["SMTPPass"].ToString();
                        string Smtpauth = MailList.Rows[0]["SMTPauth"].ToString();
                        if ((SmtpServer != "") && (SmtpUser != "") && (SmtpPass != ""))
                        {
                            StringBuilder MailMessage = new StringBuilder();
                            MailMessage.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel Room Facility</font></b></p>");
                            MailMessage.Append("<table border=\"0\">");
                            MailMessage.Append("<tr>");
                            MailMessage.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            MailMessage.AppendFormat("<td><b>{0}</b></td>", SupplierName);
                            MailMessage.Append("</tr>");
                            MailMessage.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            MailMessage.Append("<tr>");
                            MailMessage.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            MailMessage.AppendFormat("<td><b>{0}</b></td>", HotelName);
                            MailMessage.Append("</tr>");
                            MailMessage.Append("</table>");
                            string MessageBody = MailMessage.ToString();
                            // As in the other send methods, the subject names only the last item's
                            // hotel.
                            string Subject = "New Hotel Room Facility for " + HotelName;
                            Email = Email.Replace(';', ',');
                            if (CustomRegID != "0970801")
                            {
                                Mail.SendMail(SmtpUser, Email, Subject, MessageBody, SmtpServer, SmtpPort, SmtpPass);
                            }
                        }
                    }
                }
                catch (Exception Err)
                {
                }
                // Commits the batch after the mail step, whether or not the mail was sent.
                DB.CommitTransaction();
                return "OK";
            }
            catch (Exception Err)
            {
                // Rolls back when anything outside the per-item inserts fails and returns the
                // message.
                DB.RollBackTransaction();
                return Err.Message;
            }
            finally
            {
                // Releases the connection on every path.
                DB.CloseConnection();
            };
        }

        /// <summary>
        /// Returns the hotel code mappings from piHotel, each paired with the hotel name from Hotel
        /// and sorted by that name. Rejected credentials return an empty list, which looks the same
        /// as having no data.
        /// </summary>
        [WebMethod]
        public List<HotelExCodeList> GetHotelExCode(string Supplier, string UserCode, string UserPass)
        {
            DataTable Data;
            List<HotelExCodeList> List = new List<HotelExCodeList>();
            HotelExCodeList Obj = new HotelExCodeList();
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return List;
            }
            string ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString); DB.OpenConnection();

            // The inner join leaves out piHotel rows whose Hotel2 has no matching Hotel code.
            string Sql_ = " Select p.Hotel,p.Hotel2,H.Name from piHotel p with (NOLOCK) Join Hotel H (NOLOCK) on H.Code = p.Hotel2 Order by Name ";
            Data = DB.ExecuteDataTable(Sql_);
            foreach (DataRow Row in Data.Rows)
            {
                // ToString turns a NULL column into an empty string, so no field of the result is
                // null.
                Obj.SeldarioHotel = Row["Hotel"].ToString();
                Obj.TvHotel = Row["Hotel2"].ToString();
                Obj.TvHotelName = Row["Name"].ToString();
                List.Add(Obj);
            };
            // Closes the connection after all rows have been read.
            DB.CloseConnection();
            return List;
        }

        /// <summary>
        /// Returns the room and accommodation code mappings from piRoom, with the accommodation and
        /// room names looked up by code. Rejected credentials return an empty list.
        /// </summary>
        [WebMethod]
        public List<RoomExCodeList> GetRoomExCode(string Supplier, string UserCode, string UserPass)
        {
            DataTable Data;
            List<RoomExCodeList> List = new List<RoomExCodeList>();
            RoomExCodeList Obj = new RoomExCodeList();
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return List;
            }
            string ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString); DB.OpenConnection();

            // Only mappings where all four codes are non-empty and both joins find a match are
            // returned. p.* supplies the Accom, Room, Accom2 and Room2 columns read below.
            string Sql_ = @" Select p.*,AccomName=A.Name,RoomName=R.Name from piRoom p with (NOLOCK)
                                  Join RoomAccom A (NOLOCK) on A.Code = p.Accom2
                                  Join Room R (NOLOCK) on R.Code = p.Room2
                                  Where Accom <> '' and Room <> '' and Accom2 <> '' and Room2 <> '' ";
            Data = DB.ExecuteDataTable(Sql_);
            foreach (DataRow Row in Data.Rows)
            {
                Obj.SeldarioAccom = Row["Accom"].ToString();
                Obj.SeldarioRoom = Row["Room"].ToString();
                Obj.TvAccom = Row["Accom2"].ToString();
                Obj.TvRoom = Row["Room2"].ToString();
                // AccomName and RoomName are the aliases given in the select list.
                Obj.TvAccomName = Row["AccomName"].ToString();
                Obj.TvRoomName = Row["RoomName"].ToString();
                List.Add(Obj);
            };
            DB.CloseConnection();
            return List;
        }

        /// <summary>
        /// Returns the board code mappings from piBoard with the board name from Board, sorted by
        /// name. Rejected credentials return an empty list.
        /// </summary>
        [WebMethod]
        public List<BoardExCodeList> GetBoardExCode(string Supplier, string UserCode, string UserPass)
        {
            DataTable Data;
            List<BoardExCodeList> List = new List<BoardExCodeList>();
            BoardExCodeList Obj = new BoardExCodeList();
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return List;
            }
            string ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString); DB.OpenConnection();

            // The inner join leaves out mappings whose Board2 has no Board row.
            string Sql_ = " Select p.Board,p.Board2,B.Name from piBoard p with (NOLOCK) Join Board B (NOLOCK) on B.Code = p.Board2 Order by Name ";
            Data = DB.ExecuteDataTable(Sql_);
            foreach (DataRow Row in Data.Rows)
            {
                // NULL columns become empty strings through ToString.
                Obj.SeldarioBoard = Row["Board"].ToString();
                Obj.TvBoard = Row["Board2"].ToString();
                Obj.TvBoardName = Row["Name"].ToString();
                List.Add(Obj);
            };
            DB.CloseConnection();
            return List;
        }

        // flight

        [WebMethod]
        public List<FlightCodeList> GetFlightByCode(string FlightNo, string UserCode, string UserPass)
        {
            // Returns every FlightDay row for one exact flight number in fly-date order, with the
            // airline name and the departure and arrival city codes looked up by subqueries.
            // Rejected credentials return an empty list.
            DataTable Data;
            List<FlightCodeList> List = new List<FlightCodeList>();
            FlightCodeList Obj = new FlightCodeList();
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return List;
            }
            string ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString); DB.OpenConnection();

            // Each subquery gives NULL when no Airline or Location row matches, and ToString below
            // turns that into an empty string. If a subquery matched more than one row, SQL Server
            // would raise an error.
            string Sql_ = @" Select FlightNo,AirLine=(select Name from Airline (NOLOCK) Where Code = FD.AirLine),FlyDate,
                                         DepCity=(Select Code from Location (NOLOCK) Where RecID = FD.DepCity),DepAirport,DepTime,
                                         ArrCity=(Select Code from Location (NOLOCK) Where RecID = FD.ArrCity),ArrAirport,ArrTime
                                  from FlightDay FD (NOLOCK) Where FlightNo = @FlightNo order by FlyDate ";
            Data = DB.ExecuteDataTable(Sql_,
                                  new DataBaseParameter("@FlightNo", FlightNo));
            foreach (DataRow Row in Data.Rows)
            {
                Obj.FlightNo = Row["FlightNo"].ToString();
                Obj.AirLine = Row["AirLine"].ToString();
                // NULL dates become DateTime.MinValue so that Convert.ToDateTime is never called
                // on DBNull.
                Obj.FlyDate = Row["FlyDate"] != DBNull.Value ? Convert.ToDateTime(Row["FlyDate"]) : DateTime.MinValue;
                Obj.DepCity = Row["DepCity"].ToString();
                // A DataRow column lookup falls back to a case-insensitive match, so DepAirPort
                // finds the DepAirport column from the query.
                Obj.DepAirPort = Row["DepAirPort"].ToString();
                Obj.DepTime = Row["DepTime"] != DBNull.Value ? Convert.ToDateTime(Row["DepTime"]) : DateTime.MinValue;
                Obj.ArrCity = Row["ArrCity"].ToString();
                Obj.ArrAirPort = Row["ArrAirPort"].ToString();
                Obj.ArrTime = Row["ArrTime"] != DBNull.Value ? Convert.ToDateTime(Row["ArrTime"]) : DateTime.MinValue;
                List.Add(Obj);
            };
            // Closes the connection once all rows have been read.
            DB.CloseConnection();
            return List;
        }

        /// <summary>
        /// Returns FlightDay rows whose FlyDate lies between BeginDate and EndDate and whose
        /// FlightNo appears in a comma-separated list, ordered by fly date. Rejected credentials
        /// return an empty list.
        /// </summary>
        [WebMethod]
        public List<FlightDateList> GetFlightByDate(DateTime BeginDate, DateTime EndDate, string FlightNo, string UserCode, string UserPass)
        {
            DataTable Data;
            List<FlightDateList> List = new List<FlightDateList>();
            FlightDateList Obj = new FlightDateList();
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return List;
            }
            string ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString); DB.OpenConnection();

            // A null FlightNo is treated as an empty string, and splitting that still yields one
            // element (an empty string). The IN list therefore always has at least one parameter,
            // and the SQL stays valid.
            string[] FlightNos = (FlightNo ?? "").Split(',');
            List<DataBaseParameter> Params = new List<DataBaseParameter>();
            Params.Add(new DataBaseParameter("@BeginDate", BeginDate));
            Params.Add(new DataBaseParameter("@EndDate", EndDate));
            List<string> FlightParamNames = new List<string>();
            // Each flight number gets its own parameter: @FlightNo0, @FlightNo1 and so on. Spaces
            // are trimmed first and then single quotes, so "AB1, 'AB2'" becomes two parameters
            // with the values AB1 and AB2.
            for (int i = 0; i < FlightNos.Length; i++)
            {
                string ParamName = "@FlightNo" + i.ToString();
                FlightParamNames.Add(ParamName);
                Params.Add(new DataBaseParameter(ParamName, FlightNos[i].Trim().Trim('\'')));
            }

            // Only the generated parameter names are joined into the SQL text; the flight numbers
            // themselves are passed as parameter values.
            string Sql_ = @" Select FlightNo,AirLine=(select Name from Airline (NOLOCK) Where Code = FD.AirLine),FlyDate,
                                         DepCity=(Select Code from Location (NOLOCK) Where RecID = FD.DepCity),DepAirport,DepTime,
                                         ArrCity=(Select Code from Location (NOLOCK) Where RecID = FD.ArrCity),ArrAirport,ArrTime
                                  from FlightDay FD (NOLOCK) Where FlyDate Between @BeginDate and @EndDate and FlightNo in (" + string.Join(",", FlightParamNames) + " ) order by FlyDate ";
            // BETWEEN includes both ends. If EndDate carries a time of day, rows on that last day
            // count only up to that time.
            Data = DB.ExecuteDataTable(Sql_, Params.ToArray());
            foreach (DataRow Row in Data.Rows)
            {
                Obj.FlightNo = Row["FlightNo"].ToString();
                Obj.AirLine = Row["AirLine"].ToString();
                // As in GetFlightByCode, NULL dates map to DateTime.MinValue and NULL texts to
                // empty strings.
                Obj.FlyDate = Row["FlyDate"] != DBNull.Value ? Convert.ToDateTime(Row["FlyDate"]) : DateTime.MinValue;
                Obj.DepCity = Row["DepCity"].ToString();
                Obj.DepAirPort = Row["DepAirPort"].ToString();
                Obj.DepTime = Row["DepTime"] != DBNull.Value ? Convert.ToDateTime(Row["DepTime"]) : DateTime.MinValue;
                Obj.ArrCity = Row["ArrCity"].ToString();
                Obj.ArrAirPort = Row["ArrAirPort"].ToString();
                Obj.ArrTime = Row["ArrTime"] != DBNull.Value ? Convert.ToDateTime(Row["ArrTime"]) : DateTime.MinValue;
                List.Add(Obj);
            };
            // Closes the connection after the rows have been read.
            DB.CloseConnection();
            return List;
        }

        /// <summary>
        /// Inserts a pending DocReportTmp row (Status 0, creation time from the database clock) for
        /// the given reservation and document type, then starts an external program. It returns the
        /// new row's identity as text, "CheckUser" for rejected credentials, or an exception
        /// message.
        /// </summary>
        [WebMethod]
        public string TestTVDoc(string ResNo, int DocType, string AgencyUser, string Agency, string UserCode, string UserPass)
        {
            string ConnString;
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }
            ConnString = getConnString("GALVOTO");
            DataBase DB = new DataBase(ConnString);
            try
            {
                DB.OpenConnection();

                // The insert and SCOPE_IDENTITY run in one batch, so the returned value is the
                // identity created by this insert, not one from another session.
                string Sql_ = " Insert Into DocReportTmp ( ResNo, DocType,Status,CrtDate,CrtUser,CrtAgency) " +
                              " Values(@ResNo,@DocType,0,GetDate(),@AgencyUser,@Agency)" +
                              " Select SCOPE_IDENTITY() as NewID ";

                DataTable NewIDTable = DB.ExecuteDataTable(Sql_,
                                      new DataBaseParameter("@ResNo", ResNo),
                                      new DataBaseParameter("@DocType", DocType),
                                      new DataBaseParameter("@AgencyUser", AgencyUser),
                                      new DataBaseParameter("@Agency", Agency)
                                      );

                // The identity arrives as the only row of the batch's result set and is returned
                // as text.
                string NewID = NewIDTable.Rows[0]["NewID"].ToString();
                // Tv hizmet excecute ediliyor 
                using (Process p = new Process())
                {
                    // Process.Start does not wait for the program to exit. Disposing the Process
                    // object at the end of the using block does not stop the program, so the
                    // method returns right after launching it.
                    p.StartInfo.FileName = "C:\\TV\\TourVISIO.exe";
                    p.StartInfo.Arguments = "/DE /ID:451451 /RN:RU072982 /DT:5";
                    p.Start();
                }

                return NewID;       
            }
            catch (Exception Err)
            {
                // Errors from the insert or from starting the program are returned as text. With
                // no transaction here, a row inserted before a failed launch stays in the table.
                return Err.Message;
            }
            finally
            {
                // The connection is closed on both the success and the error path.
                DB.CloseConnection();
            };
        }

        /// <summary>
        /// Copies a DataRow into the public fields of an object by matching each field name to a
        /// column name. NULL columns are mapped to default values for the common field types.
        /// </summary>
        protected void DataRowToObject(DataRow Row, object Obj)//Datarow dan class yaratiyor
        {
            foreach (FieldInfo Field in Obj.GetType().GetFields())
            {
                Type type;
                type = Field.FieldType;
                // Row[Field.Name] throws when the row has no column of that name, so every public
                // field of Obj needs a matching column.
                if (Row[Field.Name] == DBNull.Value)
                {
                    // For a NULL column, a string field becomes "", an int 0, a DateTime MinValue,
                    // a bool false and a decimal 0. A field of any other type keeps its current
                    // value.
                    if (type == typeof(string))
                        Field.SetValue(Obj, "");
                    else if (type == typeof(int))
                        Field.SetValue(Obj, 0);
                    else if (type == typeof(DateTime))
                        Field.SetValue(Obj, DateTime.MinValue);
                    else if (type == typeof(bool))
                        Field.SetValue(Obj, false);
                    else if (type == typeof(decimal))
                        Field.SetValue(Obj, new decimal());
                }
                else
                {
                    // A non-NULL bool field becomes true only for the exact text "Y" or "1", so
                    // "y", "True" or 2 give false. Other fields receive the column value directly,
                    // and SetValue throws if its type differs from the field's type, for example a
                    // long column read into an int field.
                    if (type == typeof(bool))
                        Field.SetValue(Obj, ((Convert.ToString(Row[Field.Name]) == "Y") | (Convert.ToString(Row[Field.Name]) == "1") ? true : false));
                    else
                        Field.SetValue(Obj, Row[Field.Name]);

                }
            };
        }
    }
}
