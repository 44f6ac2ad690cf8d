/*
 * Takes batches of hotel special offers, extra services and minimum-stay rules from callers who
 * pass a credential check, inserts them into three tables, and emails a short HTML notice about
 * each batch. All three web methods follow the same path. CheckService gates the call, one
 * DataBase object holds a single transaction across every insert, and the first insert failure
 * rolls back the whole batch and returns the exception text. After the loop, recipients and SMTP
 * settings are read from ParamSystem on that same connection, and errors in this mail step are
 * swallowed so they never block the commit. The connection is closed in a finally block on every
 * exit path once the try is entered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using WELTAZO;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Text;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;



namespace ObleDor
{
    public partial class Service1 : System.Web.Services.WebService
    {

        /// <summary>
        /// This stores a batch of hotel special offers in SeldarioHotOtherSPO. It returns "OK" on
        /// success, "CheckUser" when the credentials are rejected, or an error message. Credentials
        /// are checked before any database work is done.
        /// </summary>
        [WebMethod]
        public string OtherSpoSend(List<OtherSpoList> OtherSpoParam, string UserCode, string UserPass)
        {
            // CheckService must return exactly "OK". Any other string, including an error text, is
            // collapsed to "CheckUser", so the caller never sees the reason and no connection is
            // created.
            string CheckCustomer = CheckService(UserCode, UserPass);
            if (CheckCustomer != "OK")
            {
                return "CheckUser";
            }

            // The "GALVOTO" key selects the connection used both for the inserts and for the
            // ParamSystem and Supplier lookups that build the notice.
            string connStr = getConnString("GALVOTO"); 



            // One DataBase instance carries the connection and the transaction for the whole call.
            // The mail lookups further down also go through it, so they run inside the same open
            // transaction.
            DataBase MyConnection = new DataBase(connStr);


            try
            {
                MyConnection.OpenConnection();
                // The transaction is begun before the loop so that every row in OtherSpoParam is
                // committed together or not at all.
                MyConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);


                // These hold values of the most recently inserted row and are overwritten on each
                // iteration, so the email describes only the last row of the batch. With an empty
                // list they stay empty strings, the loop does nothing, and the email is still
                // built with blank fields before "OK" is returned.
                string strSupplier = "";
                string strSeldarioHotelName = "";
                string strSDate = "";
                string strEDate = "";


                // Rows are inserted in list order. If the third row fails, the first two are
                // rolled back with it.
                foreach (OtherSpoList MyRule in OtherSpoParam)
                {
                    // Completed is fixed at 0, CompDate, CompUser and CompSeason are Null, and
                    // SendDate is GETDATE(). Every new row is therefore stamped with the server
                    // time and marked not completed, while all other values come through
                    // parameters.
                    string sql = " insert into SeldarioHotOtherSPO (SeldarioHotel,SeldarioHotelName,SeldarioTurop,SeldarioTuropName,SeldarioRoom,SeldarioRoomName,            SeldarioAccom,SeldarioAccomName,SeldarioBoard,SeldarioBoardName, SpoNo,SpoType,SellBegDate,SellEndDate,ResBegDate,ResEndDate,            XStay,YPay,Price,ExtBedPrice,BoardPrice,PriceOpt,Remark,PriceType,ChdRefAccom,ChdRefRoom,DaySpoType,EBSellPer,            EBSellPrice,RecDate,EarlyApp,SpoOpt,EBChdOpt,SellPer,DaySpoRatio,SellCur,Day1,Day2,SpeCode1,ContSpo,            EarlyAppType,LongStayType,LongContDay,Completed,CompDate,CompUser,SendDate,CompSeason,SupplierName,EBSellChdPRice) " +
                           " Values (@SeldarioHotel,@SeldarioHotelName,@SeldarioTurop,@SeldarioTuropName,@SeldarioRoom,@SeldarioRoomName,                             @SeldarioAccom,@SeldarioAccomName,@SeldarioBoard,@SeldarioBoardName,            @SpoNo,@SpoType,@SellBegDate,@SellEndDate,@ResBegDate,@ResEndDate,                                @XStay,@YPay,@Price,@ExtBedPrice,@BoardPrice,@PriceOpt,@Remark, @PriceType,@ChdRefAccom,@ChdRefRoom,@DaySpoType,                @EBSellPer,@EBSellPrice,@RecDate,@EarlyApp,@SpoOpt,@EBChdOpt,@SellPer,@DaySpoRatio, @SellCur,@Day1,@Day2,@SpeCode1,@ContSpo,                @EarlyAppType,@LongStayType,@LongContDay,0,Null,Null,GETDATE(),Null,@SupplierName,@EBSellChdPRice) ";

                    try
                    {
                        // Numeric fields use -1 as a "no value" sentinel: a value greater than -1
                        // is sent as is, anything else becomes DBNull. For example, XStay = 0
                        // stores 0, while XStay = -1 stores NULL. Fields without this test, such
                        // as Remark, SpoOpt or LongContDay, are sent unchanged.
                        MyConnection.ExecuteNoneQuery(sql, new DataBaseParameter[] {

                    new DataBaseParameter("@SeldarioHotel",MyRule.SeldarioHotel),
                    new DataBaseParameter("@SeldarioHotelName",MyRule.SeldarioHotelName),
                    new DataBaseParameter("@SeldarioTurop",MyRule.SeldarioTurop),
                    new DataBaseParameter("@SeldarioTuropName",MyRule.SeldarioTuropName),
                    new DataBaseParameter("@SeldarioRoom",MyRule.SeldarioRoom),
                    new DataBaseParameter("@SeldarioRoomName",MyRule.SeldarioRoomName),
                    new DataBaseParameter("@SeldarioAccom",MyRule.SeldarioAccom),
                    new DataBaseParameter("@SeldarioAccomName",MyRule.SeldarioAccomName),
                    new DataBaseParameter("@SeldarioBoard",MyRule.SeldarioBoard),
                    new DataBaseParameter("@SeldarioBoardName",MyRule.SeldarioBoardName),
                    new DataBaseParameter("@SpoNo",MyRule.SpoNo),
                    new DataBaseParameter("@SpoType",MyRule.SpoType),

                    new DataBaseParameter("@SellBegDate",MyRule.SellBegDate),
                    new DataBaseParameter("@SellEndDate",MyRule.SellEndDate),
                    new DataBaseParameter("@ResBegDate",MyRule.ResBegDate),
                    new DataBaseParameter("@ResEndDate",MyRule.ResEndDate),


                    new DataBaseParameter("@XStay",(MyRule.XStay>-1) ? MyRule.XStay : Convert.DBNull),
                    new DataBaseParameter("@YPay",(MyRule.YPay>-1) ? MyRule.YPay : Convert.DBNull),
                    new DataBaseParameter("@Price",(MyRule.Price>-1) ? MyRule.Price : Convert.DBNull),
                    new DataBaseParameter("@ExtBedPrice",(MyRule.ExtBedPrice>-1) ? MyRule.ExtBedPrice : Convert.DBNull),
                    new DataBaseParameter("@BoardPrice",(MyRule.BoardPrice>-1) ? MyRule.BoardPrice : Convert.DBNull),
                    new DataBaseParameter("@PriceOpt",(MyRule.PriceOpt>-1) ? MyRule.PriceOpt : Convert.DBNull),

                    new DataBaseParameter("@Remark",MyRule.Remark),
                    new DataBaseParameter("@PriceType",MyRule.PriceType),
                    new DataBaseParameter("@ChdRefAccom",MyRule.ChdRefAccom),
                    new DataBaseParameter("@ChdRefRoom",MyRule.ChdRefRoom),


                    new DataBaseParameter("@DaySpoType",MyRule.DaySpoType>-1 ? MyRule.DaySpoType : Convert.DBNull),
                    new DataBaseParameter("@EBSellPer",MyRule.EBSellPer>-1? MyRule.EBSellPer:Convert.DBNull),
                    new DataBaseParameter("@EBSellPrice",MyRule.EBSellPrice>-1? MyRule.EBSellPrice:Convert.DBNull),
                    new DataBaseParameter("@RecDate",MyRule.RecDate),
                    new DataBaseParameter("@EarlyApp",MyRule.EarlyApp),


                    new DataBaseParameter("@SpoOpt",MyRule.SpoOpt),
                    new DataBaseParameter("@EBChdOpt",MyRule.EBChdOpt),
                    new DataBaseParameter("@SellPer",MyRule.SellPer>-1? MyRule.SellPer:Convert.DBNull),
                    new DataBaseParameter("@DaySpoRatio",MyRule.DaySpoRatio>-1? MyRule.DaySpoRatio : Convert.DBNull),
                    new DataBaseParameter("@SellCur",MyRule.SellCur),
                    new DataBaseParameter("@Day1",MyRule.Day1>-1? MyRule.Day1 : Convert.DBNull),
                    new DataBaseParameter("@Day2",MyRule.Day2>-1? MyRule.Day2 : Convert.DBNull),
                    new DataBaseParameter("@SpeCode1",MyRule.SpeCode1),
                    new DataBaseParameter("@ContSpo",MyRule.ContSpo),

                    new DataBaseParameter("@EarlyAppType",MyRule.EarlyAppType),
                    new DataBaseParameter("@LongStayType",MyRule.LongStayType),
                    new DataBaseParameter("@LongContDay",MyRule.LongContDay),
                    new DataBaseParameter("@SupplierName",MyRule.SupplierName),
                    new DataBaseParameter("@EBSellChdPRice",MyRule.EBSellChdPRice>-1? MyRule.EBSellChdPRice:Convert.DBNull),
               });

                        // The summary fields are captured only after ExecuteNoneQuery succeeds,
                        // and both dates are formatted as day.month.year. A value
                        // Convert.ToDateTime cannot handle throws here, and the catch below then
                        // rolls back the batch even though this row's insert already ran.
                        strSupplier = MyRule.SupplierName;
                        strSeldarioHotelName = MyRule.SeldarioHotelName;
                        strSDate = Convert.ToDateTime(MyRule.ResBegDate).ToString("dd.MM.yyyy");
                        strEDate = Convert.ToDateTime(MyRule.ResEndDate).ToString("dd.MM.yyyy");


                    }

                    catch (Exception Ex)
                    {

                        // Rolling back and returning from inside the loop abandons the remaining
                        // rows, and the finally block still closes the connection. The caller
                        // receives the raw exception message instead of "OK".
                        MyConnection.RollBackTransaction();
                        return Ex.Message;

                    }

                }


                // Notification runs after all inserts but before the commit. Its own try with an
                // empty catch means a missing ParamSystem row, a bad port value or a mail error
                // silently skips the email, and the batch is still committed.
                try
                {
                    // The default recipient list is SystemAdminMails from the ParamSystem row
                    // whose Market equals the empty string. If no such row exists, Rows[0] throws
                    // and the whole email step is abandoned.
                    string sqlsystem = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable dtAdminMails = MyConnection.ExecuteDataTable(sqlsystem);
                    string mailTo = dtAdminMails.Rows[0]["SystemAdminMails"].ToString();



                    // This query treats a NULL Market as empty through IsNull, whereas the
                    // SystemAdminMails and SMTP queries match only Market = ''.
                    string strCustomRegID = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                    DataTable dtCustomRegID = MyConnection.ExecuteDataTable(strCustomRegID);
                    string customRegID = dtCustomRegID.Rows[0][0].ToString();

                    // For one specific CustomRegID, the recipient list is replaced, not extended,
                    // by the email2 address of the supplier that matches the calling UserCode.
                    if (customRegID == "0855101")
                    {
                        // The result of dbo.IsEmpty(HandlingSupplier, Code) is compared with
                        // UserCode. If no supplier matches, Rows[0] throws and no email is sent.
                        string sqlemail = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = @UserCode ";
                        DataTable dtemail = MyConnection.ExecuteDataTable(sqlemail, new DataBaseParameter[] { new DataBaseParameter("@UserCode", UserCode) });
                        mailTo = dtemail.Rows[0]["email2"].ToString();
                    }

                    // An empty recipient string skips both the SMTP lookup and the sending.
                    if (mailTo != "")
                    {
                        string sql_ = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable dt = MyConnection.ExecuteDataTable(sql_);
                        string smtpServer = dt.Rows[0]["SMTPServer"].ToString();
                        // Convert.ToInt32 throws on an empty or non-numeric SMTPPort, which ends
                        // the email step through the empty catch.
                        int Port = Convert.ToInt32(dt.Rows[0]["SMTPPort"].ToString());
                        string smtpAccount = dt.Rows[0]["SMTPAccount"].ToString();
                        string smtpPassword = dt.Rows[0]["SMTPPass"].ToString();
                        dt.Rows[0]["SMTPauth"].ToString();

                        // Server, account and password must all be non-empty; otherwise no message
                        // is built.
                        if (smtpServer != "" && smtpAccount != "" && smtpPassword != "")
                        {
                            StringBuilder sb = new StringBuilder();

                            //set header
                            sb.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel SPO</font></b></p>");
                            sb.Append("<table border=\"0\">");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            // Supplier and hotel names are HTML-encoded before going into the
                            // body, so markup characters in them show as text. The dates are
                            // inserted as the already formatted strings.
                            sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(strSupplier));
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(strSeldarioHotelName));
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> SPO Dates:</font></b></td>");
                            sb.AppendFormat("<td><b>{0} - {1}</b></td>", strSDate, strEDate);
                            sb.Append("</tr>");
                            sb.Append("</table>");

                            string mailBody = sb.ToString();
                            string mailSubject = "New Hotel SPO for " + strSeldarioHotelName;
                            // Semicolon separators become commas before the list reaches
                            // Mail.SendMail, so "first;second" becomes "first,second".
                            mailTo = mailTo.Replace(';', ',');
                            // For another specific CustomRegID the message is built but not sent.
                            // Every other value passes it to Mail.SendMail with the SMTP settings
                            // read above.
                            if (customRegID != "0970801")
                            {
                                Mail.SendMail(smtpAccount, mailTo, mailSubject, mailBody, smtpServer, Port, smtpPassword, null);
                            }


                        }
                    }
                }
                catch
                {

                }




                // The commit is reached only when every insert succeeded. Whether the email was
                // sent has no effect on it.
                MyConnection.CommitTransaction();

                return "OK";
            }
            catch (Exception Ex)
            {

                // This handler catches failures outside the per-row try, such as OpenConnection,
                // BeginTransaction or CommitTransaction, rolls back and returns the message.
                MyConnection.RollBackTransaction();
                return Ex.Message;

            }
            
            finally 
            {
                // Runs after every return above, including the early return from the row loop.
                MyConnection.CloseConnection(); 
            }
        }

        /// <summary>
        /// This stores a batch of extra service charges in SeldarioHotExtSrv. It follows the same
        /// contract as OtherSpoSend: "OK", "CheckUser", or an error message, with all rows in one
        /// transaction.
        /// </summary>
        [WebMethod]
        public string ExtSrvSend(
            List<ExtSrvList> ExtSrvParam, string UserCode, string UserPass)
        {
            // Authentication works as in OtherSpoSend. A rejected caller gets "CheckUser" before
            // any DataBase object is created.
            string CheckCustomer = CheckService(UserCode, UserPass);
            if (CheckCustomer != "OK")
            {
                return "CheckUser";
            }

            string connStr = getConnString("GALVOTO"); 



            DataBase MyConnection = new DataBase(connStr);


            try
            {
                MyConnection.OpenConnection();
                // All SeldarioHotExtSrv rows of this call share this transaction, so a partial
                // list is never committed.
                MyConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                // As in OtherSpoSend, these keep only the last inserted row's values. Here the
                // dates come from BegDate and EndDate, not from the sell dates.
                string strSupplier = "";
                string strSeldarioHotelName = "";
                string strSDate =""; 
                string  strEDate = "";
                

                foreach (ExtSrvList MyRule in ExtSrvParam)
                {
                    // New rows get Completed = 0, SendDate = GETDATE() and NULL CompDate, CompUser
                    // and CompRemark. Every other column comes from a parameter.
                    string sql = " insert into SeldarioHotExtSrv (ExtSrv,ExtSrvName,SellBegDate,SellEndDate,BegDate,EndDate,DateType,PrType,MinStay,        SeldarioHotel,SeldarioHotelName,SeldarioTurop,SeldarioTuropName,Cur,AdlPrice,ChdAge1,ChdAge2,ChdPrice,FirstChdFree, InfAge1,InfAge2,InfPrice,FirstInfFree,Completed,CompDate,CompUser,SendDate,CompRemark,SupplierName) " +
                           " Values (@ExtSrv,@ExtSrvName,@SellBegDate,@SellEndDate,@BegDate,@EndDate,@DateType,@PrType,@MinStay,        @SeldarioHotel,@SeldarioHotelName,@SeldarioTurop,@SeldarioTuropName,@Cur,@AdlPrice,@ChdAge1,@ChdAge2,@ChdPrice,@FirstChdFree,         @InfAge1,@InfAge2,@InfPrice,@FirstInfFree,0,Null,Null,GETDATE(),Null,@SupplierName)";
                    try
                    {
                        // MinStay, AdlPrice, ChdPrice, InfPrice and the child and infant age
                        // bounds use the greater-than -1 test, so -1 stores NULL and 0 stores 0.
                        // FirstChdFree, FirstInfFree, DateType and PrType are passed through
                        // unchanged.
                        MyConnection.ExecuteNoneQuery(sql, new DataBaseParameter[] {

                    new DataBaseParameter("@ExtSrv",MyRule.ExtSrv),
                    new DataBaseParameter("@ExtSrvName",MyRule.ExtSrvName),
                    new DataBaseParameter("@SellBegDate",MyRule.SellBegDate),
                    new DataBaseParameter("@SellEndDate",MyRule.SellEndDate),
                    new DataBaseParameter("@BegDate",MyRule.BegDate),
                    new DataBaseParameter("@EndDate",MyRule.EndDate),
                    new DataBaseParameter("@DateType",MyRule.DateType),
                    new DataBaseParameter("@PrType",MyRule.PrType),
                    new DataBaseParameter("@MinStay",MyRule.MinStay>-1 ? MyRule.MinStay:Convert.DBNull),
                    new DataBaseParameter("@SeldarioHotel",MyRule.SeldarioHotel),
                    new DataBaseParameter("@SeldarioHotelName",MyRule.SeldarioHotelName),
                    new DataBaseParameter("@SeldarioTurop",MyRule.SeldarioTurop),
                    new DataBaseParameter("@SeldarioTuropName",MyRule.SeldarioTuropName),
                    new DataBaseParameter("@Cur",MyRule.Cur),
                    new DataBaseParameter("@AdlPrice",MyRule.AdlPrice>-1? MyRule.AdlPrice:Convert.DBNull),
                    new DataBaseParameter("@ChdAge1",MyRule.ChdAge1>-1? MyRule.ChdAge1:Convert.DBNull),
                    new DataBaseParameter("@ChdAge2",MyRule.ChdAge2>-1? MyRule.ChdAge2:Convert.DBNull),
                    new DataBaseParameter("@ChdPrice",MyRule.ChdPrice>-1? MyRule.ChdPrice:Convert.DBNull),
                    new DataBaseParameter("@FirstChdFree",MyRule.FirstChdFree),
                    new DataBaseParameter("@InfAge1",MyRule.InfAge1>-1? MyRule.InfAge1:Convert.DBNull),
                    new DataBaseParameter("@InfAge2",MyRule.InfAge2>-1? MyRule.InfAge2:Convert.DBNull),
                    new DataBaseParameter("@InfPrice",MyRule.InfPrice>-1? MyRule.InfPrice:Convert.DBNull),
                    new DataBaseParameter("@FirstInfFree",MyRule.FirstInfFree),
                    new DataBaseParameter("@SupplierName",MyRule.SupplierName)});

                        // Captured only after a successful insert. An unconvertible BegDate or
                        // EndDate throws into the catch below and rolls back the batch.
                        strSupplier = MyRule.SupplierName;
                        strSeldarioHotelName = MyRule.SeldarioHotelName;
                        strSDate = Convert.ToDateTime(MyRule.BegDate).ToString("dd.MM.yyyy");
                        strEDate = Convert.ToDateTime(MyRule.EndDate).ToString("dd.MM.yyyy");

                    }

                    catch (Exception Ex)
                    {

                        // Stops at the first failing row, undoes the earlier inserts of this call
                        // and returns the exception text.
                        MyConnection.RollBackTransaction();
                        return Ex.Message;

                    }

                }


                // The email step mirrors OtherSpoSend and is isolated in the same way: any
                // exception here is ignored, and the commit below still happens.
                try
                {
                    string sqlsystem = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable dtAdminMails = MyConnection.ExecuteDataTable(sqlsystem);
                    string mailTo = dtAdminMails.Rows[0]["SystemAdminMails"].ToString();

                    string strCustomRegID = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                    DataTable dtCustomRegID = MyConnection.ExecuteDataTable(strCustomRegID);
                    string customRegID = dtCustomRegID.Rows[0][0].ToString();

                    // The same CustomRegID check redirects the notice to the calling supplier's
                    // email2 address instead of the admin list.
                    if (customRegID == "0855101")
                    {
                        string sqlemail = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = @UserCode ";
                        DataTable dtemail = MyConnection.ExecuteDataTable(sqlemail, new DataBaseParameter[] { new DataBaseParameter("@UserCode", UserCode) });
                        mailTo = dtemail.Rows[0]["email2"].ToString();
                    }


                    if (mailTo != "")
                    {
                        string sql_ = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable dt = MyConnection.ExecuteDataTable(sql_);
                        string smtpServer = dt.Rows[0]["SMTPServer"].ToString();
                        int Port = Convert.ToInt32(dt.Rows[0]["SMTPPort"].ToString());
                        string smtpAccount = dt.Rows[0]["SMTPAccount"].ToString();
                        string smtpPassword = dt.Rows[0]["SMTPPass"].ToString();
                        dt.Rows[0]["SMTPauth"].ToString();

                        // Without server, account and password, no message is built and nothing is
                        // sent.
                        if (smtpServer != "" && smtpAccount != "" && smtpPassword != "")
                        {
                            StringBuilder sb = new StringBuilder();

                            //set header
                            sb.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel Extra Service</font></b></p>");
                            sb.Append("<table border=\"0\">");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(strSupplier));
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(strSeldarioHotelName));
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Extra Service Dates:</font></b></td>");
                            sb.AppendFormat("<td><b>{0} - {1}</b></td>", strSDate, strEDate);
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Note :</font></b></td>");
                            // The note row is fixed text and is not taken from the request.
                            sb.AppendFormat("<td><b>{0}</b></td>", "This extra service is Compulsory.");
                            sb.Append("</tr>");
                            sb.Append("</table>");


                            string mailBody = sb.ToString();
                            string mailSubject = "New Hotel Extra Service for " + strSeldarioHotelName;
                            mailTo = mailTo.Replace(';', ',');
                            // The same CustomRegID that suppresses sending for offers also
                            // suppresses it for extra-service notices.
                            if (customRegID != "0970801")
                            {
                                Mail.SendMail(smtpAccount, mailTo, mailSubject, mailBody, smtpServer, Port, smtpPassword, null);
                            }
                        }
                    }
                }
                catch
                {

                }


                // Committed only after every row was inserted. The email outcome plays no part.
                MyConnection.CommitTransaction();

                return "OK";
            }
            catch (Exception Ex)
            {

                // Covers failures outside the loop's own try, including the commit itself.
                MyConnection.RollBackTransaction();
                return Ex.Message;

            }
            
            finally {
                MyConnection.CloseConnection();
            }
        }


        /// <summary>
        /// This stores minimum stay rules in SeldarioHotRest. It follows the same return contract and
        /// all-or-nothing transaction as the other send methods.
        /// </summary>
        [WebMethod]
        public string HotelMinStaySend(List<HotelMinStayList> HotelMinStayParam, string UserCode, string UserPass)
        {
            // Same credential gate as the other send methods. No connection is opened for a
            // rejected caller.
            string CheckCustomer = CheckService(UserCode, UserPass);
            if (CheckCustomer != "OK")
            {
                return "CheckUser";
            }

            string connStr = getConnString("GALVOTO");


            DataBase MyConnection = new DataBase(connStr);


            try
            {
                MyConnection.OpenConnection();
                // All SeldarioHotRest inserts of this call share this transaction and are
                // committed or rolled back together.
                MyConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                // The loop below does not assign strSupplier, so it keeps its empty value. The
                // hotel name and dates hold the last row's values.
                string strSupplier = "";
                string strSeldarioHotelName = "";
                string strSDate = "";
                string strEDate = "";


                foreach (HotelMinStayList MyRule in HotelMinStayParam)
                {
                    // This insert has no status or timestamp columns, unlike the other two tables.
                    // MinStay is sent without the -1 sentinel test used elsewhere.
                    string sql = " insert into SeldarioHotRest (SeldarioHotel,SeldarioHotelName,SeldarioRoom,SeldarioRoomName,SeldarioBoard,SeldarioBoardName,BegDate,EndDate,MinStay)        Values (@SeldarioHotel,@SeldarioHotelName,@SeldarioRoom,@SeldarioRoomName,@SeldarioBoard,@SeldarioBoardName,@BegDate,@EndDate,@MinStay)";
                    try
                    {
                        MyConnection.ExecuteNoneQuery(sql, new DataBaseParameter[] {

                    new DataBaseParameter("@BegDate",MyRule.BegDate),
                    new DataBaseParameter("@EndDate",MyRule.EndDate),
                    new DataBaseParameter("@SeldarioHotel",MyRule.SeldarioHotel),
                    new DataBaseParameter("@SeldarioHotelName",MyRule.SeldarioHotelName),
                    new DataBaseParameter("@SeldarioRoom",MyRule.SeldarioRoom),
                    new DataBaseParameter("@SeldarioRoomName",MyRule.SeldarioRoomName),
                    new DataBaseParameter("@SeldarioBoard",MyRule.SeldarioBoard),
                    new DataBaseParameter("@SeldarioBoardName",MyRule.SeldarioBoardName),
                    new DataBaseParameter("@MinStay",MyRule.MinStay),
                    });


                        // Only the hotel name and the two dates are kept for the email. A date
                        // Convert.ToDateTime cannot handle rolls the whole batch back through the
                        // catch below.
                        strSeldarioHotelName = MyRule.SeldarioHotelName;
                        strSDate = Convert.ToDateTime(MyRule.BegDate).ToString("dd.MM.yyyy");
                        strEDate = Convert.ToDateTime(MyRule.EndDate).ToString("dd.MM.yyyy");

                    }

                    catch (Exception Ex)
                    {

                        // Stops at the first failing rule, undoes the earlier inserts of this call
                        // and returns the message.
                        MyConnection.RollBackTransaction();
                        return Ex.Message;

                    }

                }


                // Recipient selection, the SMTP lookup and the ignored errors work as in the other
                // two send methods.
                try
                {
                    string sqlsystem = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable dtAdminMails = MyConnection.ExecuteDataTable(sqlsystem);
                    string mailTo = dtAdminMails.Rows[0]["SystemAdminMails"].ToString();

                    string strCustomRegID = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                    DataTable dtCustomRegID = MyConnection.ExecuteDataTable(strCustomRegID);
                    string customRegID = dtCustomRegID.Rows[0][0].ToString();

                    // The same supplier-recipient override applies for this CustomRegID.
                    if (customRegID == "0855101")
                    {
                        string sqlemail = "select email2 from Supplier (NOLOCK) where dbo.IsEmpty(HandlingSupplier,Code) = @UserCode ";
                        DataTable dtemail = MyConnection.ExecuteDataTable(sqlemail, new DataBaseParameter[] { new DataBaseParameter("@UserCode", UserCode) });
                        mailTo = dtemail.Rows[0]["email2"].ToString();
                    }


                    // An empty recipient list skips the SMTP lookup and sending.
                    if (mailTo != "")
                    {
                        string sql_ = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable dt = MyConnection.ExecuteDataTable(sql_);
                        string smtpServer = dt.Rows[0]["SMTPServer"].ToString();
                        int Port = Convert.ToInt32(dt.Rows[0]["SMTPPort"].ToString());
                        string smtpAccount = dt.Rows[0]["SMTPAccount"].ToString();
                        string smtpPassword = dt.Rows[0]["SMTPPass"].ToString();
                        dt.Rows[0]["SMTPauth"].ToString();

                        // All three SMTP values must be non-empty before the body is built.
                        if (smtpServer != "" && smtpAccount != "" && smtpPassword != "")
                        {
                            StringBuilder sb = new StringBuilder();

                            //set header
                            sb.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel Min Stay</font></b></p>");
                            sb.Append("<table border=\"0\">");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name : NULL</font></b></td>");
                            sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(strSupplier));
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            // The hotel name is HTML-encoded, so markup characters in it show as
                            // text in the message.
                            sb.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(strSeldarioHotelName));
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Min Stay Dates:</font></b></td>");
                            sb.AppendFormat("<td><b>{0} - {1}</b></td>", strSDate, strEDate);
                            sb.Append("</tr>");
                            sb.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            sb.Append("<tr>");
                            sb.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Note :</font></b></td>");
                            sb.AppendFormat("<td><b>{0}</b></td>", "This minimum stay is Compulsory.");
                            sb.Append("</tr>");
                            sb.Append("</table>");


                            string mailBody = sb.ToString();
                            string mailSubject = "New Hotel Min Stay for " + strSeldarioHotelName;
                            mailTo = mailTo.Replace(';', ',');
                            // Sending is suppressed for the same CustomRegID as in the other
                            // methods.
                            if (customRegID != "0970801")
                            {
                                Mail.SendMail(smtpAccount, mailTo, mailSubject, mailBody, smtpServer, Port, smtpPassword, null);
                            }
                        }
                    }
                }
                catch
                {

                }


                // Committed whether or not the notice was sent.
                MyConnection.CommitTransaction();

                return "OK";
            }
            catch (Exception Ex)
            {

                // Catches connection, transaction or commit failures, rolls back and returns their
                // message.
                MyConnection.RollBackTransaction();
                return Ex.Message;

            }

            finally
            { 
                // Closes the connection on every path once the try is entered, including the early
                // returns from the loop.
                MyConnection.CloseConnection(); 
            }
        }


    }
}
