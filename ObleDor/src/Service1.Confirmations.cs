/*
 * Lets an outside supplier system report confirmation statuses back into the reservation databases
 * through web methods. Each status-changing method first checks the caller with CheckService and
 * returns "CheckUser" unless it answers "OK". It then opens a DataBase on a connection chosen by
 * getConnString, begins a ReadUncommitted transaction and runs its queries or stored procedures.
 * On success it commits and returns "OK"; on an exception it rolls back and returns the exception
 * message, and it closes the connection in finally. UpdConf and UpdConfNew update service rows in
 * one database, UpdConf may also e-mail the agency, and the three UpdOther methods turn a
 * one-letter status into a numeric code for procedures in another database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Data;
using System.Web.Services;
using WELTAZO;
using System.Xml.Serialization;
using System.Text;


namespace ObleDor
{
    /// <summary>
    /// Summary description for Service1
    /// </summary>
    public partial class Service1 : System.Web.Services.WebService
    {
        /// <summary>
        /// Records a single supplier confirmation for service row RecID through
        /// usp_SetSejourServiceConfirm and may then e-mail the agency. Callers get "CheckUser", a
        /// text naming RecID when no service row exists, "OK", or an exception message, so any
        /// answer other than "OK" means the change was not stored.
        /// </summary>
        [WebMethod]
        public string UpdConf(string RecID, string SeldarioStat, string UserCode, string UserPass, string TvNote, string SeldarioUser)
        {
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }

            string conn = getConnString("GALVOTO");
            DataBase db = new DataBase(conn);
            string strSQL = null;
            DataTable dtResServ = null;
            DataTable dtCustomRegId = null;
            string CustomRegId = "";
            string statConf = "";
            string resNo = "";
            string email = "";
            string Mainoffice = "";

            try
            {
                db.OpenConnection();
                // Reads CustomRegID from the ParamSystem row whose Market is NULL or empty. The
                // value only matters later, to decide whether mail may be sent. If no such row
                // exists, Rows[0] throws and the outer catch returns the exception text.
                strSQL = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
                dtCustomRegId = db.ExecuteDataTable(strSQL);

                CustomRegId = dtCustomRegId.Rows[0][0].ToString();

                // The transaction starts after the parameter read, and together with the NOLOCK
                // hints the reads below can see uncommitted data.
                db.BeginTransaction(IsolationLevel.ReadUncommitted);

                strSQL = " Select StatConf, ResNo from ResService (Nolock) Where RecID=@RecID";
                dtResServ = db.ExecuteDataTable(strSQL, new DataBaseParameter("@RecID", RecID));
                // This return happens inside the try, so the finally block still closes the
                // connection.
                if (dtResServ.Rows.Count == 0)                
                    return "This Reservation can be deleted or entered again TourVISIO side. Please Contact your Tour Operator. RecID = " + RecID + " ";                
                
                // Columns are read by position and follow the select order: StatConf, then ResNo.
                // resNo is the key used for every mail query further down.
                statConf = dtResServ.Rows[0][0].ToString();
                resNo = dtResServ.Rows[0][1].ToString();

                // The stored procedure does the actual status update; its five arguments are
                // passed through unchanged from the caller.
                strSQL = " exec usp_SetSejourServiceConfirm  @RecID, @SeldarioStat, @UserCode, @TVNote, @SeldarioUser ";
                db.ExecuteNoneQuery(strSQL, new DataBaseParameter("@RecID", RecID), new DataBaseParameter("@SeldarioStat", SeldarioStat),
                                            new DataBaseParameter("@UserCode", UserCode), new DataBaseParameter("@TVNote", TvNote),
                                            new DataBaseParameter("@SeldarioUser", SeldarioUser));
                
                #region Mail Gönderimi

                // This inner try swallows every failure while preparing or sending the mail, so
                // the confirmation is still committed below. A missing parameter row, a
                // non-numeric port, a missing leader or an SMTP error never reaches the outer
                // catch.
                try
                {
                    // The market is taken from the reservation's ResMain row. Mail is only
                    // considered when that market's AgencyMailResChg is exactly "Y".
                    strSQL = "Select AgencyMailResChg From ParamReser (NOLOCK) where Market=(Select Market from ResMain (NOLOCK) Where ResNo = @ResNo)";
                    DataTable dt = db.ExecuteDataTable(strSQL, new DataBaseParameter("@ResNo", resNo));
                    string AgencyMailResChg  = dt.Rows[0]["AgencyMailResChg"].ToString();
                    if (AgencyMailResChg == "Y")
                    {

                        // SMTP settings come from the ParamSystem row of the same market. SMTPPort
                        // must parse as an integer, otherwise Convert.ToInt32 throws and the inner
                        // catch skips the mail.
                        strSQL = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market=(Select Market from ResMain (NOLOCK) Where ResNo = @ResNo)";
                        DataTable dts = db.ExecuteDataTable(strSQL,new DataBaseParameter("@ResNo",resNo));
                        string SMTPServer = dts.Rows[0]["SMTPServer"].ToString();
                        int SMTPPort = Convert.ToInt32(dts.Rows[0]["SMTPPort"].ToString());
                        string SMTPAccount = dts.Rows[0]["SMTPAccount"].ToString();
                        string SMTPPass = dts.Rows[0]["SMTPPass"].ToString();
                        string smtpauth = dts.Rows[0]["SMTPauth"].ToString();

                        // Mail goes out only when server, account and password are all non-empty
                        // and CustomRegId is not the listed value.
                        if (SMTPServer != "" && SMTPAccount != "" && SMTPPass != "" 

                             && CustomRegId != "0970801")
                        {                           

                            // Takes the reservation together with its leader customer (Leader =
                            // 'Y'). Departure and arrival city names are looked up in Location. If
                            // no leader row exists, Rows[0] below throws and the mail is skipped.
                            strSQL   = @"Select Top 1 R.ConfStat, R.ResNo, R.Market, R.Agency, R.BegDate, R.EndDate, 
                                                  isnull(R.AgencyUser,'') AgencyUser, C.Name, C.Surname, R.ResStat,
                                                  DepCity = (Select Name From Location (NOLOCK) Where RecID = R.DepCity),
                                                  ArrCity = (Select Name From Location (NOLOCK) Where RecID = R.ArrCity) 
                                           From ResMain R (NOLOCK) 
                                           Join ResCust C (NOLOCK) on R.ResNo = C.ResNo 
                                           Where C.Leader ='Y' and R.ResNo = @ResNo";
                            DataTable dtReservation = db.ExecuteDataTable(strSQL, new DataBaseParameter("@ResNo", resNo));

                            string AgencyUser = "";
                            string confStat = dtReservation.Rows[0]["ConfStat"].ToString();
                            string resNo2 = dtReservation.Rows[0]["ResNo"].ToString();
                            string market = dtReservation.Rows[0]["Market"].ToString();
                            string agency = dtReservation.Rows[0]["Agency"].ToString();                            
                            AgencyUser = dtReservation.Rows[0]["AgencyUser"].ToString();
                            string DepCity = dtReservation.Rows[0]["DepCity"].ToString();                            
                            string ArrCity = dtReservation.Rows[0]["ArrCity"].ToString();                            
                            // Both dates are formatted as two-digit day, two-digit month and
                            // four-digit year, separated by dots. A NULL date makes
                            // Convert.ToDateTime throw, which also skips the mail.
                            string BegDate = Convert.ToDateTime(dtReservation.Rows[0]["BegDate"]).ToString("dd.MM.yyyy");
                            string EndDate = Convert.ToDateTime(dtReservation.Rows[0]["EndDate"]).ToString("dd.MM.yyyy");
                            string Name = dtReservation.Rows[0]["Name"].ToString();
                            string SurName = dtReservation.Rows[0]["SurName"].ToString();

                            // The recipient is looked up in order: the reservation's agency user
                            // (active when Status is 'Y' or NULL), then the agency's EMail1, then
                            // the main office's EMail1. Each later step runs only while email is
                            // still empty.
                            if (AgencyUser != "")
                            {
                                strSQL = " Select Agency,EMail from AgencyUser (NOLOCK) Where Agency = @Agency and Code=@Code and isnull(Status,'Y') = 'Y' ";
                                DataTable dtOfficeMail = db.ExecuteDataTable(strSQL, new DataBaseParameter("@Agency", agency), 
                                                                            new DataBaseParameter("@Code", AgencyUser));
                                // If the agency user has no active row, Rows[0] throws and no mail
                                // is sent.
                                email = dtOfficeMail.Rows[0]["EMail"].ToString();
                            }

                            if (email == "")
                            {
                                strSQL = "Select EMail1, Mainoffice, AgencyType from Agency (NOLOCK) Where Code=@Code ";
                                DataTable dtAgencyMail = db.ExecuteDataTable(strSQL, new DataBaseParameter("@Code", agency));

                                email = dtAgencyMail.Rows[0]["EMail1"].ToString();                                
                                Mainoffice = dtAgencyMail.Rows[0]["Mainoffice"].ToString();
                                // An empty AgencyType counts as 0. A non-numeric value throws into
                                // the inner catch.
                                int AgencyType = dtAgencyMail.Rows[0]["AgencyType"].ToString() != "" ? Convert.ToInt32(dtAgencyMail.Rows[0]["AgencyType"].ToString()) : 0;

                                // For agency type 2 the update is committed and "OK" is returned
                                // at once, so no mail is sent. This check is only reached when the
                                // agency user gave no address.
                                if (AgencyType == 2)
                                {
                                    db.CommitTransaction();
                                    return "OK";
                                }
                            }

                            //Bayi mail listesinde acentanın maili yoksa ana Bayi datasından mail alınıyor.
                            if (email == "" && Mainoffice != "")
                            {
                                // Mainoffice is only filled by the agency lookup above, so this
                                // fallback runs only after that lookup also found an empty EMail1.
                                strSQL = "Select EMail1 from Agency (NOLOCK) Where Code=@Code ";
                                DataTable dtAgencyMail = db.ExecuteDataTable(strSQL, new DataBaseParameter("@Code", Mainoffice));

                                email = dtAgencyMail.Rows[0]["EMail1"].ToString();
                            }

                            #region Gonderilecek Mailin HTML hazırlanışı...

                            // Builds the HTML body as a table of four label/value rows
                            // (reservation number, route, dates, leader), each followed by a 5px
                            // spacer row. The leader is shown as surname, then name.
                            StringBuilder strBuilder = new StringBuilder();
                            strBuilder.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">Change(s) is made in the reservation defined below.</font></b></p>");
                            strBuilder.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">Please check your reservation.</font></b></p>");
                            strBuilder.Append("<table border=\"0\">");
                            strBuilder.Append("<tr>");
                            strBuilder.Append("<td width=\"150px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Reservation Number:</font></b></td>");
                            strBuilder.AppendFormat("<td><b>{0}</b></td>", resNo2);
                            strBuilder.Append("</tr>");
                            strBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            strBuilder.Append("<tr>");
                            strBuilder.Append("<td width=\"150px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Route:</font></b></td>");
                            strBuilder.AppendFormat("<td><b>{0} -> {1} </b></td>", DepCity, ArrCity);
                            strBuilder.Append("</tr>");
                            strBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            strBuilder.Append("<tr>");
                            strBuilder.Append("<td width=\"150px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Reservation Dates:</font></b></td>");
                            strBuilder.AppendFormat("<td><b>{0} - {1}</b></td>", BegDate, EndDate);
                            strBuilder.Append("</tr>");
                            strBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            strBuilder.Append("<tr>");
                            strBuilder.Append("<td width=\"150px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Leader:</font></b></td>");
                            strBuilder.AppendFormat("<td><b>{0} {1}</b></td>", SurName, Name);
                            strBuilder.Append("</tr>");                            
                            strBuilder.Append("</table>");
                            
                            #endregion

                            string body = strBuilder.ToString();
                            string subject = "Changed Information For Reservation Number =" + resNo2;

                            // Stored address lists may be separated by semicolons. They are
                            // rewritten with commas, so "a@x;b@y" reaches Mail.SendMail as
                            // "a@x,b@y".
                            email = email.Replace(';', ',');

                            // The SMTP account doubles as the sender address, and the same market
                            // settings supply server, port and password.
                            Mail.SendMail(SMTPAccount, email, subject, body, SMTPServer, SMTPPort, SMTPPass, null);
                        }
                    }                        

                }
                catch
                {

                }
                #endregion

                // This commit covers the procedure call and is reached whether or not any mail was
                // sent.
                db.CommitTransaction();
                return "OK";
            }
            catch (Exception ex)
            {
                // The rollback undoes the stored procedure's changes, and the exception text is
                // returned as the result string.
                db.RollBackTransaction();
                return ex.Message;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try.
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Batch version of UpdConf that applies each TSanConf directly with SQL, without the
        /// stored procedure and without mail. Items are handled in list order, each in its own
        /// transaction. Processing stops at the first item whose service row is missing, already
        /// has the requested status, or has a StatConf other than 0.
        /// </summary>
        [WebMethod]
        public List<TSanConfResult> UpdConfNew(List<TSanConf> SanConf, string UserCode, string UserPass, string TvNote)
        {            
            List<TSanConfResult> Results = new List<TSanConfResult>();
            // This single TSanConfResult is created once, and every Add below appends that same
            // object. Later assignments to RecID and ResultMsg therefore show in every entry
            // already in the list.
            TSanConfResult Result = new TSanConfResult();
            int RecID = 0;

            if (CheckService(UserCode, UserPass) != "OK")
            {
                // A RecID of -1 marks the authentication failure, since no item has been looked at
                // yet.
                Result.RecID = -1;
                Result.ResultMsg = "CheckUser";
                Results.Add(Result);
                                                
                return Results;
            }

            string conn = getConnString("GALVOTO");
            DataBase db = new DataBase(conn);
            string strSQL = null;

            string statConf = "";
            string resNo = "";

            try
            {
                db.OpenConnection();

                foreach (TSanConf TSan in SanConf)
                {
                    // Each item gets its own transaction. Items committed earlier stay committed
                    // if a later item stops the loop or throws.
                    db.BeginTransaction(IsolationLevel.ReadUncommitted);

                    strSQL = " Select StatConf, ResNo from ResService (Nolock) Where RecID=@RecID";
                    // The service row is found by TSan.TvID, while the result echoes the caller's
                    // own TSan.RecID.
                    DataTable dtResServ = db.ExecuteDataTable(strSQL, new DataBaseParameter("@RecID", TSan.TvID));
                    RecID = TSan.RecID;

                    if (dtResServ.Rows.Count == 0)
                    {
                        Result.RecID = RecID;
                        Result.ResultMsg = "This Reservation can be deleted or entered again TourVISIO side. Please Contact your Tour Operator. RecID = " + TSan.TvID + " ";
                        Results.Add(Result);
                        return Results;
                    }
                    statConf = dtResServ.Rows[0][0].ToString();
                    resNo = dtResServ.Rows[0][1].ToString();

                    // Stops when the requested value already matches: StatConf 1 with NewVal "E"
                    // (confirmed), or StatConf 2 with NewVal "H".
                    if ((statConf == "1" && TSan.NewVal == "E") || (statConf == "2" && TSan.NewVal == "H"))
                    {
                        Result.RecID = RecID;
                        Result.ResultMsg = "TourVISIO Status and Sejour Status same";
                        Results.Add(Result);
                        return Results;
                    }

                    // Only StatConf 0 is changed. For "E", the active service (StatSer 0 or 1) is
                    // set to StatConf 1, and its AllotType 'O' becomes 'X'. ResMain.ConfStat
                    // becomes 1 only when no active service of that reservation still has StatConf
                    // other than 1. Example: with three active services, two already at 1 and this
                    // one at 0, the count is 0 after the update, so ConfStat is set. For "H",
                    // StatConf becomes 2 in ResService and ResServiceExt. Any other NewVal changes
                    // no rows, but is still logged and reported as "OK".
                    if (statConf == "0")
                    {
                        strSQL = @" if @NewVal = 'E' 
                                   begin
                                   Update ResService Set AllotType = 'X' 
                                   Where RecID = @TvID and StatSer in (0,1) and StatConf = 0 and AllotType = 'O' 

                                   Update ResService Set StatConf = '1' , StatConfDate = GETDATE()
                                   Where RecID = @TvID and StatSer in (0,1) and StatConf = 0 

                                   Update ResMain Set ConfStat = 1 , ConfStatDate = GETDATE()                    
                                   Where ResNo = (Select ResNo from ResService (NOLOCK) Where RecID = @TvID )
                                   and (Select Count (*) from ResService (NOLOCK) 
                                          Where ResNo = (Select ResNo from ResService (NOLOCK) Where RecID = @TvID )
                                                and StatConf <> 1 and StatSer in (0,1) ) = 0
                                    end
                                    else 
                                    if @NewVal = 'H'
                                    begin
                                    Update ResService Set StatConf = '2' , StatConfDate = GETDATE()
                                    Where RecID = @TvID and StatSer in (0,1) and StatConf = 0 

                                    Update ResServiceExt Set StatConf = '2' , StatConfDate = GETDATE()
                                    Where ServiceID = @TvID and StatSer in (0,1) and StatConf = 0 
                                    end ";
                        db.ExecuteNoneQuery(strSQL, new DataBaseParameter("@NewVal", TSan.NewVal), new DataBaseParameter("@TvID", TSan.TvID));

                        // Each status-0 item is logged with the calling UserCode as supplier and
                        // the requested NewVal.
                        string StrSeldarioLog = " Insert Into SupConfLog (Supplier, ServiceID, ResNo, ConfDate, SejourConfStat) "+
                                           " Values(@UserCode, @TvID, @ResNo ,GetDate(), @NewVal) ";
                        db.ExecuteNoneQuery(StrSeldarioLog, new DataBaseParameter("@UserCode", UserCode), new DataBaseParameter("@TvID", TSan.TvID),
                                                       new DataBaseParameter("@ResNo", resNo), new DataBaseParameter("@NewVal", TSan.NewVal));
                    }
                    else
                    {
                        // Turns codes 1, 2 and 3 into readable text, and any other code is shown
                        // as is. Status 1 with "H" or status 2 with "E" also end here.
                        if (statConf == "1")
                        {
                            statConf = "OK";
                        }
                        if (statConf == "2")
                        {
                            statConf = "Not Confirm";
                        }
                        if (statConf == "3")
                        {
                            statConf = "No Show";
                        }

                        Result.RecID = RecID;
                        Result.ResultMsg = "TourVISIO Status is : " + statConf + ". Please Contact Your Tour Operator.";
                        Results.Add(Result);
                        return Results;
                    }

                    db.CommitTransaction();
                    Result.RecID = RecID;
                    Result.ResultMsg = "OK";
                    Results.Add(Result);                    

                }

                return Results;                

            }
            catch (Exception ex)
            {
                // Rolls back only the current item's transaction. The result carries the RecID of
                // the item being processed when the exception occurred.
                db.RollBackTransaction();
                Result.RecID = RecID;
                Result.ResultMsg = ex.Message;
                Results.Add(Result);
                return Results;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Confirms claims in the database chosen by the "TV2Other" key. It maps the letter status
        /// to a numeric code, calls up_SavePartnerConfirmation with the voucher as claim list, and
        /// then stores the supplier note on the claim.
        /// </summary>
        [WebMethod]
        public string UpdOtherConf(string SeldarioVoucher, string SeldarioStat, string SeldarioTuropNote, string UserCode, string UserPass)
        {
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }

            string ToSeldarioStat = "";

            string conn = getConnString("TV2Other");
            DataBase db = new DataBase(conn);
            string strSQL = null;

            try
            {
                db.OpenConnection();

                db.BeginTransaction(IsolationLevel.ReadUncommitted);

                // Mapping: H to 0, W and S to 1, E to 2, N and G to 3. Any other value, including
                // null, falls through to 3, so "X" gives "3".
                if (SeldarioStat == "H")
                    ToSeldarioStat = "0"; //Hold - Accepté                    
                if (SeldarioStat == "W")
                    ToSeldarioStat = "1"; //Waiting - Demande                    
                if (SeldarioStat == "E")
                    ToSeldarioStat = "2"; //Confirmed - Confirmé                    
                if (SeldarioStat == "N")
                    ToSeldarioStat = "3"; //Not Confirmed - Refusé
                if (SeldarioStat == "G")
                    ToSeldarioStat = "3"; //Cancelled - Refusé
                if (SeldarioStat == "S")
                    ToSeldarioStat = "1";
                if (ToSeldarioStat == "")
                    ToSeldarioStat = "3";

                // The user argument is the fixed value "86", and the last three arguments are sent
                // as database NULL.
                strSQL = " exec up_SavePartnerConfirmation @ClaimList, @Status, @User, @Partpass, @AutoConfirm, @OSessionInc ";
                db.ExecuteNoneQuery(strSQL, new DataBaseParameter("@ClaimList", SeldarioVoucher), new DataBaseParameter("@Status", ToSeldarioStat),
                                            new DataBaseParameter("@User", "86"), new DataBaseParameter("@Partpass", System.Convert.DBNull), 
                                            new DataBaseParameter("@AutoConfirm", System.Convert.DBNull), 
                                            new DataBaseParameter("@OSessionInc", System.Convert.DBNull));


                // Commas are removed before matching claim.inc. A voucher sent as "12345," becomes
                // "12345", but "12,34" becomes "1234", so the note targets one combined value.
                SeldarioVoucher = SeldarioVoucher.Replace(",", "");
                strSQL = " update claim set comment = @SeldarioTuropNote where inc = @SeldarioVoucher";
                db.ExecuteNoneQuery(strSQL, new DataBaseParameter("@SeldarioTuropNote", SeldarioTuropNote), new DataBaseParameter("@SeldarioVoucher", SeldarioVoucher));
                db.CommitTransaction();

                return "OK";
            }
            catch (Exception ex)
            {
                db.RollBackTransaction();                
                return ex.Message;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Same flow as UpdOtherConf, but it calls up_SaveConfirmation with an empty order list and
        /// reason "0", then stores the note on the claim.
        /// </summary>
        [WebMethod]
        public string UpdOtherConfAuto(string SeldarioVoucher, string SeldarioStat, string SeldarioTuropNote, string UserCode, string UserPass)
        {
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }

            string ToSeldarioStat = "";

            string conn = getConnString("TV2Other");
            DataBase db = new DataBase(conn);
            string strSQL = null;

            try
            {
                db.OpenConnection();

                db.BeginTransaction(IsolationLevel.ReadUncommitted);

                // Same letter-to-code table as UpdOtherConf. Keep the two tables matching when
                // either one changes.
                if (SeldarioStat == "H")
                    ToSeldarioStat = "0"; //Hold - Accepté                    
                if (SeldarioStat == "W")
                    ToSeldarioStat = "1"; //Waiting - Demande                    
                if (SeldarioStat == "E")
                    ToSeldarioStat = "2"; //Confirmed - Confirmé                    
                if (SeldarioStat == "N")
                    ToSeldarioStat = "3"; //Not Confirmed - Refusé
                if (SeldarioStat == "G")
                    ToSeldarioStat = "3"; //Cancelled - Refusé
                if (SeldarioStat == "S")
                    ToSeldarioStat = "1";
                if (ToSeldarioStat == "")
                    ToSeldarioStat = "3";

                // The claim list carries the voucher, and the order list is passed as an empty
                // string.
                strSQL = " exec up_SaveConfirmation @ClaimList, @OrderList, @Status, @User, @Reason, @Partpass, @AutoConfirm, @OSessionInc ";
                db.ExecuteNoneQuery(strSQL, new DataBaseParameter("@ClaimList", SeldarioVoucher), 
                                            new DataBaseParameter("@OrderList", ""),
                                            new DataBaseParameter("@Status", ToSeldarioStat),
                                            new DataBaseParameter("@User", "86"), 
                                            new DataBaseParameter("@Reason", "0"), 
                                            new DataBaseParameter("@Partpass", System.Convert.DBNull), 
                                            new DataBaseParameter("@AutoConfirm", System.Convert.DBNull), 
                                            new DataBaseParameter("@OSessionInc", System.Convert.DBNull));


                // Commas are stripped as in UpdOtherConf, so only a single-voucher value matches
                // one claim row.
                SeldarioVoucher = SeldarioVoucher.Replace(",", "");
                strSQL = " update claim set comment = @SeldarioTuropNote where inc = @SeldarioVoucher";
                db.ExecuteNoneQuery(strSQL, new DataBaseParameter("@SeldarioTuropNote", SeldarioTuropNote), new DataBaseParameter("@SeldarioVoucher", SeldarioVoucher));
                db.CommitTransaction();

                return "OK";
            }
            catch (Exception ex)
            {
                db.RollBackTransaction();
                return ex.Message;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Confirms by order list instead of claim list through up_SaveConfirmation, and writes no
        /// note. It uses the same status table as the other two UpdOther methods.
        /// </summary>
        [WebMethod]
        public string UpdOtherConfOrder(string SeldarioOrderList, string SeldarioStat, string UserCode, string UserPass)
        {
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }

            string ToSeldarioStat = "";

            string conn = getConnString("TV2Other");
            DataBase db = new DataBase(conn);
            string strSQL = null;

            try
            {
                db.OpenConnection();

                db.BeginTransaction(IsolationLevel.ReadUncommitted);

                if (SeldarioStat == "H")
                    ToSeldarioStat = "0"; //Hold - Accepté                    
                if (SeldarioStat == "W")
                    ToSeldarioStat = "1"; //Waiting - Demande                    
                if (SeldarioStat == "E")
                    ToSeldarioStat = "2"; //Confirmed - Confirmé                    
                if (SeldarioStat == "N")
                    ToSeldarioStat = "3"; //Not Confirmed - Refusé
                if (SeldarioStat == "G")
                    ToSeldarioStat = "3"; //Cancelled - Refusé
                if (SeldarioStat == "S")
                    ToSeldarioStat = "1";
                if (ToSeldarioStat == "")
                    ToSeldarioStat = "3";

                // ClaimList is empty and SeldarioOrderList is passed unchanged, so the procedure
                // receives the whole list in one call.
                strSQL = " exec up_SaveConfirmation @ClaimList, @OrderList, @Status, @User, @Reason, @Partpass, @AutoConfirm, @OSessionInc ";
                db.ExecuteNoneQuery(strSQL, new DataBaseParameter("@ClaimList", ""),
                                            new DataBaseParameter("@OrderList", SeldarioOrderList),
                                            new DataBaseParameter("@Status", ToSeldarioStat),
                                            new DataBaseParameter("@User", "86"),
                                            new DataBaseParameter("@Reason", "0"),
                                            new DataBaseParameter("@Partpass", System.Convert.DBNull),
                                            new DataBaseParameter("@AutoConfirm", System.Convert.DBNull),
                                            new DataBaseParameter("@OSessionInc", System.Convert.DBNull));

                db.CommitTransaction();

                return "OK";
            }
            catch (Exception ex)
            {
                db.RollBackTransaction();
                return ex.Message;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Needs no credentials and touches no database; it returns the constant 3.00 as a double.
        /// </summary>
        [WebMethod]
        public double GetVersion()
        {
            return 3.00;
        }
    }
}
