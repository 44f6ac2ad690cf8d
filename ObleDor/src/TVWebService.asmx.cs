/*
 * Lets an authenticated supplier push hotel contracts, special offers (SPOs), stop sales and extra
 * services into staging tables through ASMX web methods, and notifies administrators by e-mail.
 * Each Send method first passes the caller's code and password to CheckService and returns
 * "CheckUser" unless the answer is "OK". It then resolves the GALVOTO connection string through
 * getConnString, opens one DataBase connection and runs all its inserts in a single transaction.
 * An insert failure rolls back and returns the exception message. Otherwise an admin mail is
 * attempted (once per row in SendStopSale), the transaction is committed and "OK" is returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;

using System.Data.SqlClient;
using WELTAZO;

namespace ObleDor
{
    /// <summary>
    /// Web service class whose methods share only getConnString, CheckService and the MasRecID
    /// field. Each web method builds, opens and closes its own DataBase object instead of keeping a
    /// connection on the instance, so no database state carries over between method calls beyond
    /// MasRecID.
    /// </summary>
    [WebService(Namespace = "http://www.travelservice.example")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class TVWebService : System.Web.Services.WebService
    {
        /// <summary>
        /// Holds the identity returned by the most recent SeldarioHotContHeader insert, so the
        /// room, child and release loops that follow can write it as their MasRecID value. It keeps
        /// its value between assignments. If two header items return 101 and 102, every detail row
        /// after them is written with 102. With no header items, the detail rows get whatever the
        /// field already holds, which is 0 on a new instance.
        /// </summary>
        public int MasRecID = 0;

        //Get Database Connection String
        protected string getConnString(string dbName)
        {
            // Looks up a connection string by logical name in ~/Data/database.xml. The file is
            // read and parsed into a new DataSet on every call, so each Send method reads it
            // twice, once here and once inside CheckService. Only the first table is scanned. The
            // name column is compared with ordinary case-sensitive string equality, so "galvoto"
            // would not match "GALVOTO".
            DataSet ds = new DataSet();
            // Server.MapPath resolves the app-relative path against the site root. Both
            // CheckService and the Send methods call getConnString before entering their try
            // blocks, so a missing or malformed file makes ReadXml throw straight out of the web
            // method rather than producing "NO" or an error string.
            ds.ReadXml(Server.MapPath("~/Data/database.xml"));
            // Starts empty, so a name with no matching row returns an empty string instead of
            // null, and that empty string is what the DataBase constructor then receives.
            string conStr = "";
            // Tables[0] assumes ReadXml produced at least one table, and that table must have name
            // and connstr columns or the indexers below throw.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                if (row["name"].ToString() == dbName)
                {
                    conStr = row["connstr"].ToString();
                    // Stops at the first match, so if the same name appears twice in the XML, the
                    // earlier row's connection string is returned.
                    break;
                }
            }
            return conStr;
        }

        #region WebMethodCheckService
        /// <summary>
        /// For controlling web service with User Name and Password
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Pass"></param>
        /// <returns></returns>
        [WebMethod(Description = "For controlling web service with User Name and Password")]
        public string CheckService(string UserName, string Pass)
        {
            // Returns "OK" only when a Supplier row matches both the code and the password exactly
            // as given, and that row has AllowSendRes equal to "Y" and SendType equal to "3".
            // Every other outcome gives "NO", including an exception thrown after the connection
            // string was resolved. The Send methods compare the result with "OK", so any other
            // status string added here would count as a rejection.
            string result;

            // The connection string is resolved outside the try, so a failure reading database.xml
            // is not turned into "NO" but propagates to the web method's caller.
            DataBase dbClass = new DataBase(getConnString("GALVOTO"));

            // control starts as "NO" and is switched to "OK" only as the last step of the success
            // path. Nothing after that switch can throw, so the catch block, which returns
            // control, can only report "NO".
            string control = "NO";
            string allowSendRes = "";
            string sendType = "";

            try
            {
                // OpenConnection is inside the try. If it throws, the catch still returns "NO" and
                // the finally block still calls CloseConnection.
                dbClass.OpenConnection();

                // The code and password are bound as parameters, not concatenated into the SQL
                // text. NOLOCK lets this lookup read Supplier without waiting on locks held by
                // other sessions.
                string SQLc = "Select Code, AllowSendRes, SendType, ConPas from Supplier (Nolock) Where Code=@Code and ConPas=@ConPas";
                DataTable dt = dbClass.ExecuteDataTable(SQLc,
                                                            new DataBaseParameter("@Code", UserName),
                                                            new DataBaseParameter("@ConPas", Pass));
                // No row means either the code is unknown or the password differs. Both cases
                // report "NO", so the caller cannot tell which one failed.
                if (dt.Rows.Count == 0)
                {
                    control = "NO";
                }
                else
                {
                    // Only the first returned row is examined. A NULL AllowSendRes or SendType
                    // becomes an empty string through DBNull's ToString, which fails the check
                    // below.
                    allowSendRes = dt.Rows[0]["AllowSendRes"].ToString();
                    sendType = dt.Rows[0]["SendType"].ToString();

                    // Both conditions must hold. For example, AllowSendRes "Y" with SendType "2"
                    // gives "NO", and a lowercase "y" also gives "NO" because string != is
                    // case-sensitive.
                    if ((allowSendRes != "Y") || (sendType != "3"))
                    {
                        control = "NO";
                    }
                    else
                    {
                        control = "OK";
                    }
                }

                //Return Value
                result = control;
            }
            catch
            {
                //Return Value
                result = control;
            }
            finally
            {
                // Runs on every path, including after the catch, so the connection used for the
                // check is released before the calling Send method opens its own.
                dbClass.CloseConnection();
            }

            return result;
        }
        #endregion

        #region WebMethodSendContractPrice
        /// <summary>
        /// For Sending Hotel Contract
        /// </summary>
        /// <param name="HeaderParams"></param>
        /// <param name="RoomPriceParams"></param>
        /// <param name="ChildPriceParams"></param>
        /// <param name="ReleaseParams"></param>
        /// <param name="UserCode"></param>
        /// <param name="UserPass"></param>
        /// <returns></returns>
        [WebMethod(Description = "For Sending Hotel Contract")]
        public string SendContractPrice(List<Header> HeaderParams, List<RoomPrice> RoomPriceParams,
                                        List<ChildPrice> ChildPriceParams, List<Release> ReleaseParams,
                                        string UserCode, string UserPass)
        {
            //Check User
            string userOk = CheckService(UserCode, UserPass);
            // Authentication runs on its own connection before this method opens one. Any result
            // other than "OK" stops here with "CheckUser", and nothing is written.
            if (userOk != "OK")
            {
                return "CheckUser";
            }


            // result ends as "OK" after a commit, or as the Message of the exception that caused a
            // rollback. Every return path assigns it first, so the empty starting value is never
            // returned.
            string result = "";

            // A separate DataBase object is created for the writes, because CheckService has
            // already closed its connection in its finally block.
            DataBase dbClass = new DataBase(getConnString("GALVOTO"));

            try
            {
                dbClass.OpenConnection();

                // Every insert of this call goes through this one transaction, so a failure in any
                // loop also undoes the header and the detail rows already written by earlier
                // loops.
                dbClass.BeginTransaction(IsolationLevel.ReadUncommitted);


                //Variable for Send Mail
                string SupplierName = "";
                // These hold the supplier name, hotel name and formatted contract dates of the
                // last header item that was inserted successfully. With an empty HeaderParams list
                // they stay empty strings, and the mail, if sent, shows blank values.
                string adiOtelAci = "";
                string sozlesmeTarihBasi = "";
                string sozlesmeTarihSonu = "";

                //------------------------------------------------------------------------
                #region Header
                foreach (Header dr in HeaderParams)
                {
                    //Insert SeldarioHotContHeader
                    string SQL = " insert into SeldarioHotContHeader (SupplierName,Hotel,HotelName,Operator,OperatorName,Season,BegDate,EndDate,Currency," +
	                                                            "PriceOpt,SendDate,CompDate,Completed,ResBegDate,ResEndDate,SpoNr,PriceType,Day1,Day2,Remark,ContResource) " +
                                 " Values (@SupplierName,@Hotel,@HotelName,@Operator,@OperatorName,@Season,@BegDate,@EndDate,@Currency," +
	                                      "@PriceOpt,GETDATE(),Null,0,@ResBegDate,@ResEndDate,@SpoNr,@PriceType,@Day1,@Day2,@Remark,0) " +
                                 " Select SCOPE_IDENTITY() as RecID ";
                    // The INSERT and the SELECT SCOPE_IDENTITY() run as one batch, so the single
                    // row that comes back carries the identity generated by this insert in this
                    // scope. Every header row gets the server time in SendDate, NULL in CompDate,
                    // 0 in Completed and 0 in ContResource.
                    try
                    {
                        // ExecuteDataTable is used instead of ExecuteNoneQuery because the batch
                        // ends in a SELECT whose one-column result is needed for MasRecID.
                        DataTable dt = dbClass.ExecuteDataTable(SQL,
                                                                    new DataBaseParameter("@SupplierName", dr.SupplierName),
                                                                    new DataBaseParameter("@Hotel", dr.Hotel),
                                                                    new DataBaseParameter("@HotelName", dr.HotelName),
                                                                    new DataBaseParameter("@Operator", dr.Operator),
                                                                    new DataBaseParameter("@OperatorName", dr.OperatorName),
                                                                    new DataBaseParameter("@Season", dr.Season),
                                                                    new DataBaseParameter("@BegDate", dr.BeginDate),
                                                                    new DataBaseParameter("@EndDate", dr.EndDate),
                                                                    new DataBaseParameter("@Currency", dr.Currency),
                                                                    new DataBaseParameter("@PriceOpt", dr.PriceOpt),
                                                                    new DataBaseParameter("@ResBegDate", dr.ResBeginDate),
                                                                    new DataBaseParameter("@ResEndDate", dr.ResEndDate),
                                                                    new DataBaseParameter("@SpoNr", dr.SpoNr),
                                                                    new DataBaseParameter("@PriceType", dr.PriceType),
                                                                    new DataBaseParameter("@Day1", dr.Day1),
                                                                    new DataBaseParameter("@Day2", dr.Day2),
                                                                    new DataBaseParameter("@Remark", dr.Remark));

                        // The mail values are copied before MasRecID is set. If a date conversion
                        // here throws, the header row exists in the transaction but the catch
                        // rolls it back and returns.
                        SupplierName = dr.SupplierName;
                        adiOtelAci = dr.HotelName;
                        // Each date is converted with Convert.ToDateTime and formatted as a
                        // two-digit day, two-digit month and four-digit year separated by dots. A
                        // value that cannot be converted throws into the catch below and discards
                        // the whole call.
                        sozlesmeTarihBasi = Convert.ToDateTime(dr.BeginDate).ToString("dd.MM.yyyy");
                        // SCOPE_IDENTITY comes back as a numeric value, so it is turned into text
                        // and parsed with Convert.ToInt32. An empty result table would make
                        // Rows[0] throw into the same catch.
                        sozlesmeTarihSonu = Convert.ToDateTime(dr.EndDate).ToString("dd.MM.yyyy");

                        //Do Not Delete.
                        MasRecID = Convert.ToInt32(dt.Rows[0][0].ToString());
                    }
                    catch(Exception ex)
                    {
                        // Each loop's catch rolls back and returns at once. The return still
                        // passes through the outer finally, so CloseConnection runs, but the outer
                        // catch is not entered and RollBackTransaction runs only once.
                        dbClass.RollBackTransaction();
                        result = ex.Message;
                        return result;
                    }
                }
                #endregion
                //-----------------------------------------------------------------------
                #region RoomPrice
                foreach (RoomPrice dr in RoomPriceParams)
                {
                    //Insert SeldarioHotCont
                    string SQL = " insert into SeldarioHotCont (MasRecID,Accom,AccomName,Room,RoomName,Board,BoardName,Period,BegDate,EndDate,PerType,Adult,ExtBed,BoardPrice, " +
                                                          "WeekendPrice,PriceType,ChdRefAccom,ChdRefRoom,ReviseNo,ReviseDate, " +
                                                          "Pax,MinAdl,MaxAdl,MaxChd,MaxPax) " +
                                " Values (@MasRecID,@Accom,@AccomName,@Room,@RoomName,@Board,@BoardName,@Period,@BegDate,@EndDate,@PerType,@Adult,@ExtBed,@BoardPrice, " +
                                         "@WeekendPrice,@PriceType,@ChdRefAccom,@ChdRefRoom,@ReviseNo,@ReviseDate, " +
                                         "@Pax,@MinAdl,@MaxAdl,@MaxChd,@MaxPax) ";
                    // Every room row is tied to the header through MasRecID as left by the header
                    // loop. Prices use -1 as an absent marker: a value above -1 is stored, so 0 is
                    // kept as a real zero, while -1 or anything lower is written as NULL. For
                    // example, AdultPrice 0 stores 0 and AdultPrice -1 stores NULL.
                    try
                    {
                        // No rows are read back, so ExecuteNoneQuery is used. The cast to object
                        // lets each conditional mix a numeric value with DBNull.Value. PeriodType
                        // is written to the PerType column.
                        dbClass.ExecuteNoneQuery(SQL,
                                                    new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Accom", dr.Accom),
                                                    new DataBaseParameter("@AccomName", dr.AccomName),
                                                    new DataBaseParameter("@Room", dr.Room),
                                                    new DataBaseParameter("@RoomName", dr.RoomName),
                                                    new DataBaseParameter("@Board", dr.Board),
                                                    new DataBaseParameter("@BoardName", dr.BoardName),
                                                    new DataBaseParameter("@Period", dr.Period),
                                                    new DataBaseParameter("@BegDate", dr.BeginDate),
                                                    new DataBaseParameter("@EndDate", dr.EndDate),
                                                    new DataBaseParameter("@PerType", dr.PeriodType),
                                                    new DataBaseParameter("@Adult", dr.AdultPrice > -1 ? (object)dr.AdultPrice : DBNull.Value),
                                                    new DataBaseParameter("@ExtBed", dr.ExtBedPrice > -1 ? (object)dr.ExtBedPrice : DBNull.Value),
                                                    new DataBaseParameter("@BoardPrice", dr.BoardPrice > -1 ? (object)dr.BoardPrice : DBNull.Value),
                                                    new DataBaseParameter("@WeekendPrice", dr.WeekendPrice > -1 ? (object)dr.WeekendPrice : DBNull.Value),
                                                    new DataBaseParameter("@PriceType", dr.PriceType),
                                                    new DataBaseParameter("@ChdRefAccom", dr.ChdRefAccom),
                                                    new DataBaseParameter("@ChdRefRoom", dr.ChdRefRoom),
                                                    new DataBaseParameter("@ReviseNo", dr.ReviseNo),
                                                    new DataBaseParameter("@ReviseDate", dr.ReviseDate),
                                                    new DataBaseParameter("@Pax", dr.Pax),
                                                    new DataBaseParameter("@MinAdl", dr.MinAdl),
                                                    new DataBaseParameter("@MaxAdl", dr.MaxAdl),
                                                    new DataBaseParameter("@MaxChd", dr.MaxChd),
                                                    new DataBaseParameter("@MaxPax", dr.MaxPax));
                    }
                    catch(Exception ex)
                    {
                        // A failed room insert also discards the header rows written earlier in
                        // this call, because they share the transaction.
                        dbClass.RollBackTransaction();
                        result = ex.Message;
                        return result;
                    }
                }
                #endregion
                //-----------------------------------------------------------------------
                #region ChildPrice
                foreach (ChildPrice dr in ChildPriceParams)
                {
                    //Insert SeldarioHotContChd
                    string SQL = " insert into SeldarioHotContChd (MasRecID,Period,BegDate,EndDate,PerType,Adl,Accom,Room,Board,ReviseNo,ReviseDate, " +
                                                            "C1Age1,C1Age2,C1Per,C1Price,C2Age1,C2Age2,C2Per,C2Price,C3Age1,C3Age2,C3Per,C3Price,C4Age1,C4Age2,C4Per,C4Price) " +
                                 " Values (@MasRecID,@Period,@BegDate,@EndDate,@PerType,@Adl,@Accom,@Room,@Board,@ReviseNo,@ReviseDate, " +
                                        "@C1Age1,@C1Age2,@C1Per,@C1Price,@C2Age1,@C2Age2,@C2Per,@C2Price,@C3Age1,@C3Age2,@C3Per,@C3Price,@C4Age1,@C4Age2,@C4Per,@C4Price) ";

                    // Each child row can describe up to four child bands. Each band has two ages,
                    // a percent and a price, and every one of those sixteen values follows the
                    // same rule: above -1 is stored, otherwise NULL.
                    try
                    {
                        // Period dates are stored only when they are later than today's date minus
                        // ten years. An unset DateTime default, or any date on or before that
                        // cutoff, is written as NULL. The cutoff moves with the server clock, so a
                        // date that is stored today can become NULL on a later call.
                        dbClass.ExecuteNoneQuery(SQL,
                                                    new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Period", dr.Period),
                                                    new DataBaseParameter("@BegDate", dr.BeginDate > System.DateTime.Today.AddYears(-10) ? (object)dr.BeginDate : DBNull.Value),
                                                    new DataBaseParameter("@EndDate", dr.EndDate > System.DateTime.Today.AddYears(-10) ? (object)dr.EndDate : DBNull.Value),
                                                    new DataBaseParameter("@PerType", dr.PeriodType),
                                                    new DataBaseParameter("@Adl", dr.Adult),
                                                    new DataBaseParameter("@Accom", dr.Accom),
                                                    new DataBaseParameter("@Room", dr.Room),
                                                    new DataBaseParameter("@Board", dr.Board),
                                                    new DataBaseParameter("@ReviseNo", dr.ReviseNo),
                                                    new DataBaseParameter("@ReviseDate", dr.ReviseDate),
                                                    new DataBaseParameter("@C1Age1", dr.Chd1Age1 > -1 ? (object)dr.Chd1Age1 : DBNull.Value),
                                                    new DataBaseParameter("@C1Age2", dr.Chd1Age2 > -1 ? (object)dr.Chd1Age2 : DBNull.Value),
                                                    new DataBaseParameter("@C1Per", dr.Chd1Percent > -1 ? (object)dr.Chd1Percent : DBNull.Value),
                                                    new DataBaseParameter("@C1Price", dr.Chd1Price > -1 ? (object)dr.Chd1Price : DBNull.Value),
                                                    new DataBaseParameter("@C2Age1", dr.Chd2Age1 > -1 ? (object)dr.Chd2Age1 : DBNull.Value),
                                                    new DataBaseParameter("@C2Age2", dr.Chd2Age2 > -1 ? (object)dr.Chd2Age2 : DBNull.Value),
                                                    new DataBaseParameter("@C2Per", dr.Chd2Percent > -1 ? (object)dr.Chd2Percent : DBNull.Value),
                                                    new DataBaseParameter("@C2Price", dr.Chd2Price > -1 ? (object)dr.Chd2Price : DBNull.Value),
                                                    new DataBaseParameter("@C3Age1", dr.Chd3Age1 > -1 ? (object)dr.Chd3Age1 : DBNull.Value),
                                                    new DataBaseParameter("@C3Age2", dr.Chd3Age2 > -1 ? (object)dr.Chd3Age2 : DBNull.Value),
                                                    new DataBaseParameter("@C3Per", dr.Chd3Percent > -1 ? (object)dr.Chd3Percent : DBNull.Value),
                                                    new DataBaseParameter("@C3Price", dr.Chd3Price > -1 ? (object)dr.Chd3Price : DBNull.Value),
                                                    new DataBaseParameter("@C4Age1", dr.Chd4Age1 > -1 ? (object)dr.Chd4Age1 : DBNull.Value),
                                                    new DataBaseParameter("@C4Age2", dr.Chd4Age2 > -1 ? (object)dr.Chd4Age2 : DBNull.Value),
                                                    new DataBaseParameter("@C4Per", dr.Chd4Percent > -1 ? (object)dr.Chd4Percent : DBNull.Value),
                                                    new DataBaseParameter("@C4Price", dr.Chd4Price > -1 ? (object)dr.Chd4Price : DBNull.Value));
                    }
                    catch (Exception ex)
                    {
                        // Same early-return handling as the other loops: the header and room rows
                        // of this call are rolled back with the failed child row.
                        dbClass.RollBackTransaction();
                        result = ex.Message;
                        return result;
                    }
                }
                #endregion
                //------------------------------------------------------------------------
                #region Release
                foreach (Release dr in ReleaseParams)
                {
                    //Insert SeldarioHotRelease
                    string SQL = " insert into SeldarioHotRelease (MasRecID,Accom,Room,Day,BegDate,EndDate) " +
                                 " Values (@MasRecID,@Accom,@Room,@Day,@BegDate,@EndDate) ";
                    // Release rows are linked to the header through MasRecID as well. Only Day
                    // uses the -1 marker; Accom, Room and both dates are passed as they arrive.
                    try
                    {
                        dbClass.ExecuteNoneQuery(SQL,
                                                    new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Accom", dr.Accom),
                                                    new DataBaseParameter("@Room", dr.Room),
                                                    new DataBaseParameter("@Day", dr.Day > -1 ? (object)dr.Day : DBNull.Value),
                                                    new DataBaseParameter("@BegDate", dr.BeginDate),
                                                    new DataBaseParameter("@EndDate", dr.EndDate));
                    }
                    catch (Exception ex)
                    {
                        // A failed release insert rolls back the header, room and child rows of
                        // this call and returns the exception message.
                        dbClass.RollBackTransaction();
                        result = ex.Message;
                        return result;
                    }
                }
                #endregion
                //-----------------------------------------------------------------------

                #region Send Mail To Admins

                //Send e-mail to system admins
                try
                {
                    // The whole mail block sits in a try with an empty catch, so a missing
                    // ParamSystem row, an unparsable port or an SMTP failure never changes the
                    // outcome: the commit still runs and "OK" is returned. These reads use the
                    // same connection and transaction as the inserts.
                    string SQL = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable dt = dbClass.ExecuteDataTable(SQL);
                    // Rows[0] assumes the Market filter matches a row. If it matches none, the
                    // exception is swallowed and no mail is sent.
                    string mailList = dt.Rows[0]["SystemAdminMails"].ToString();

                    // An empty admin list skips mail entirely, and the SMTP settings are queried
                    // only when there is a list to send to.
                    if (mailList != "")
                    {
                        string SQLmail = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable dtMail = dbClass.ExecuteDataTable(SQLmail);
                        string SMTPServer = dtMail.Rows[0]["SMTPServer"].ToString();
                        // SMTPPort is parsed from its text form. A NULL column becomes an empty
                        // string, and Convert.ToInt32 throws on it, which silently cancels the
                        // mail.
                        int SMTPPort = Convert.ToInt32(dtMail.Rows[0]["SMTPPort"].ToString());
                        string SMTPAccount = dtMail.Rows[0]["SMTPAccount"].ToString();
                        string SMTPPass = dtMail.Rows[0]["SMTPPass"].ToString();
                        string SMTPAuth = dtMail.Rows[0]["SMTPauth"].ToString();

                        // Mail goes out only when the server, account and password are all
                        // non-empty. The port is not checked here and is passed on as read.
                        if ((SMTPServer != "") && (SMTPAccount != "") && (SMTPPass != ""))
                        {
                            //Send E-Mail
                            System.Text.StringBuilder oBuilder = new System.Text.StringBuilder();
                            oBuilder.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel Contract</font></b></p>");
                            oBuilder.Append("<table border=\"0\">");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            // The supplier and hotel names come from the caller and are
                            // HTML-encoded before going into the body. The dates are strings this
                            // method has already formatted itself.
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(SupplierName));
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(adiOtelAci));
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Contract Dates:</font></b></td>");
                            oBuilder.AppendFormat("<td><b>{0} - {1}</b></td>", sozlesmeTarihBasi, sozlesmeTarihSonu);
                            oBuilder.Append("</tr>");
                            oBuilder.Append("</table>");

                            string mailMessage = oBuilder.ToString();
                            // The subject is plain text built from the hotel name of the last
                            // inserted header, and is not HTML-encoded.
                            string konu = "New Hotel Contract for " + adiOtelAci;

                            // Semicolons become commas, so a stored list "a;b;c" reaches
                            // Mail.SendMail as "a,b,c".
                            mailList = mailList.Replace(';', ',');
                            Mail.SendMail(SMTPAccount, mailList, konu, mailMessage, SMTPServer, SMTPPort, SMTPPass, null);
                        }
                    }
                }
                catch
                {
                }

                #endregion

                // The commit follows the mail attempt. If the commit throws, the outer catch rolls
                // back and returns the message, even though administrators may already have been
                // mailed.
                dbClass.CommitTransaction();
                result = "OK";
            }
            catch (Exception ex)
            {
                // Reached for failures outside the loop catches: OpenConnection, BeginTransaction
                // or CommitTransaction throwing, or a null parameter list, whose foreach throws
                // NullReferenceException. The caller receives the exception message instead of
                // "OK".
                dbClass.RollBackTransaction();
                result = ex.Message;
            }
            finally
            {
                // Runs on every path, including the early returns from the loop catches, so the
                // write connection is closed once per call.
                dbClass.CloseConnection();
            }

            return result;
        }
        #endregion

        #region WebMethodSendHotelSpo
        /// <summary>
        /// For sending Hotel SPO
        /// </summary>
        /// <param name="HeaderParams"></param>
        /// <param name="RoomPriceParams"></param>
        /// <param name="ChildPriceParams"></param>
        /// <param name="UserCode"></param>
        /// <param name="UserPass"></param>
        /// <returns></returns>
        [WebMethod(Description = "For sending Hotel SPO")]
        public string SendHotelSpo(List<Header> HeaderParams, List<RoomPrice> RoomPriceParams, 
                                    List<ChildPrice> ChildPriceParams, string UserCode, string UserPass)
        {
            //Check User
            string userOk = CheckService(UserCode, UserPass);
            // Same authentication gate as SendContractPrice: a rejected caller gets "CheckUser"
            // before this method builds its own DataBase object.
            if (userOk != "OK")
            {
                return "CheckUser";
            }


            string result = "";

            DataBase dbClass = new DataBase(getConnString("GALVOTO"));

            try
            {
                dbClass.OpenConnection();

                // SPO data is written in one transaction like a contract, with header, room and
                // child loops but no release loop.
                dbClass.BeginTransaction(IsolationLevel.ReadUncommitted);


                //Variable for Send Mail
                string SupplierName = "";
                // These hold the last successfully inserted SPO header's supplier, hotel name and
                // dates for the mail. They stay blank if no header was sent.
                string adiOtelAci = "";
                string sozlesmeTarihBasi = "";
                string sozlesmeTarihSonu = "";


                #region Header
                // The header insert matches the one in SendContractPrice except that ContResource
                // is not in the column list, so SPO headers get no explicit ContResource value
                // from this statement.
                foreach (Header dr in HeaderParams)
                {
                   
                    //Insert SeldarioHotContHeader
                    string SQL = " insert into SeldarioHotContHeader (SupplierName,Hotel,HotelName,Operator,OperatorName,Season,BegDate,EndDate,Currency," +
	                                                            "PriceOpt,SendDate,CompDate,Completed,ResBegDate,ResEndDate,SpoNr,PriceType,Day1,Day2,Remark) " +
                                 " Values (@SupplierName,@Hotel,@HotelName,@Operator,@OperatorName,@Season,@BegDate,@EndDate,@Currency," +
	                                      "@PriceOpt,GETDATE(),Null,0,@ResBegDate,@ResEndDate,@SpoNr,@PriceType,@Day1,@Day2,@Remark) " +
                                 " Select SCOPE_IDENTITY() as RecID ";
                         
                 
                    // Here MasRecID is assigned before the mail values are copied. If a date
                    // conversion then throws, MasRecID already holds the new identity, but the
                    // catch rolls back and returns before any detail row can use it.
                    try
                    {
                        DataTable dt = dbClass.ExecuteDataTable(SQL,
                                                                    new DataBaseParameter("@SupplierName", dr.SupplierName),
                                                                    new DataBaseParameter("@Hotel", dr.Hotel),
                                                                    new DataBaseParameter("@HotelName", dr.HotelName),
                                                                    new DataBaseParameter("@Operator", dr.Operator),
                                                                    new DataBaseParameter("@OperatorName", dr.OperatorName),
                                                                    new DataBaseParameter("@Season", dr.Season),
                                                                    new DataBaseParameter("@BegDate", dr.BeginDate),
                                                                    new DataBaseParameter("@EndDate", dr.EndDate),
                                                                    new DataBaseParameter("@Currency", dr.Currency),
                                                                    new DataBaseParameter("@PriceOpt", dr.PriceOpt),
                                                                    new DataBaseParameter("@ResBegDate", dr.ResBeginDate),
                                                                    new DataBaseParameter("@ResEndDate", dr.ResEndDate),
                                                                    new DataBaseParameter("@SpoNr", dr.SpoNr),
                                                                    new DataBaseParameter("@PriceType", dr.PriceType),
                                                                    new DataBaseParameter("@Day1", dr.Day1),
                                                                    new DataBaseParameter("@Day2", dr.Day2),
                                                                    new DataBaseParameter("@Remark", dr.Remark));

                        //Do Not Delete.
                        MasRecID = Convert.ToInt32(dt.Rows[0][0].ToString());

                        SupplierName = dr.SupplierName;
                        adiOtelAci = dr.HotelName;
                        sozlesmeTarihBasi = Convert.ToDateTime(dr.BeginDate).ToString("dd.MM.yyyy");
                        sozlesmeTarihSonu = Convert.ToDateTime(dr.EndDate).ToString("dd.MM.yyyy");
                    }
                    catch (Exception ex)
                    {
                        dbClass.RollBackTransaction();
                        result = ex.Message;
                        return result;
                    }
                }
                #endregion


                #region RoomPrice
                // Each room price item becomes one SeldarioHotCont row tied to the last SPO header
                // of this call through MasRecID.
                foreach (RoomPrice dr in RoomPriceParams)
                {
                    //Insert SeldarioHotCont
                    string SQL = " insert into SeldarioHotCont (MasRecID,Accom,AccomName,Room,RoomName,Board,BoardName,Period,BegDate,EndDate,PerType,Adult,ExtBed,SalePer, " +
                                                        "BoardPrice,WeekendPrice,PriceType,ChdRefAccom,ChdRefRoom,ReviseNo,ReviseDate, " +
                                                        "Pax,MinAdl,MaxAdl,MaxChd,MaxPax) " +
                                " Values (@MasRecID,@Accom,@AccomName,@Room,@RoomName,@Board,@BoardName,@Period,@BegDate,@EndDate,@PerType,@Adult,@ExtBed,@SalePer, " +
                                        "@BoardPrice,@WeekendPrice,@PriceType,@ChdRefAccom,@ChdRefRoom,@ReviseNo,@ReviseDate, " +
                                        "@Pax,@MinAdl,@MaxAdl,@MaxChd,@MaxPax) ";

                    // SalePer is the only value checked with != -1 instead of > -1. -1 becomes
                    // NULL, but other negative values are stored as given. For example,
                    // SalePercent -10 writes -10, while AdultPrice -10 would write NULL.
                    try
                    {
                        dbClass.ExecuteNoneQuery(SQL,
                                                    new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Accom", dr.Accom),
                                                    new DataBaseParameter("@AccomName", dr.AccomName),
                                                    new DataBaseParameter("@Room", dr.Room),
                                                    new DataBaseParameter("@RoomName", dr.RoomName),
                                                    new DataBaseParameter("@Board", dr.Board),
                                                    new DataBaseParameter("@BoardName", dr.BoardName),
                                                    new DataBaseParameter("@Period", dr.Period),
                                                    new DataBaseParameter("@BegDate", dr.BeginDate),
                                                    new DataBaseParameter("@EndDate", dr.EndDate),
                                                    new DataBaseParameter("@PerType", dr.PeriodType),
                                                    new DataBaseParameter("@Adult", dr.AdultPrice > -1 ? (object)dr.AdultPrice : DBNull.Value),
                                                    new DataBaseParameter("@ExtBed", dr.ExtBedPrice > -1 ? (object)dr.ExtBedPrice : DBNull.Value),
                                                    new DataBaseParameter("@SalePer", dr.SalePercent != -1 ? (object)dr.SalePercent : DBNull.Value),
                                                    new DataBaseParameter("@BoardPrice", dr.BoardPrice > -1 ? (object)dr.BoardPrice : DBNull.Value),
                                                    new DataBaseParameter("@WeekendPrice", dr.WeekendPrice > -1 ? (object)dr.WeekendPrice : DBNull.Value),
                                                    new DataBaseParameter("@PriceType", dr.PriceType),
                                                    new DataBaseParameter("@ChdRefAccom", dr.ChdRefAccom),
                                                    new DataBaseParameter("@ChdRefRoom", dr.ChdRefRoom),
                                                    new DataBaseParameter("@ReviseNo", dr.ReviseNo),
                                                    new DataBaseParameter("@ReviseDate", dr.ReviseDate),
                                                    new DataBaseParameter("@Pax", dr.Pax),
                                                    new DataBaseParameter("@MinAdl", dr.MinAdl),
                                                    new DataBaseParameter("@MaxAdl", dr.MaxAdl),
                                                    new DataBaseParameter("@MaxChd", dr.MaxChd),
                                                    new DataBaseParameter("@MaxPax", dr.MaxPax));
                    }
                    catch (Exception ex)
                    {
                        // A failed SPO room insert rolls back the SPO header and earlier room rows
                        // of this call and returns the message.
                        dbClass.RollBackTransaction();
                        result = ex.Message;
                        return result;
                    }
                }
                #endregion

                #region ChildPrice
                // Child prices use the same SeldarioHotContChd statement, ten-year date cutoff and
                // -1 markers as in SendContractPrice, linked to this call's SPO header.
                foreach (ChildPrice dr in ChildPriceParams)
                {
                    //Insert SeldarioHotContChd
                    string SQL = " insert into SeldarioHotContChd (MasRecID,Period,BegDate,EndDate,PerType,Adl,Accom,Room,Board,ReviseNo,ReviseDate, " +
                                                            "C1Age1,C1Age2,C1Per,C1Price,C2Age1,C2Age2,C2Per,C2Price,C3Age1,C3Age2,C3Per,C3Price,C4Age1,C4Age2,C4Per,C4Price) " +
                                 " Values (@MasRecID,@Period,@BegDate,@EndDate,@PerType,@Adl,@Accom,@Room,@Board,@ReviseNo,@ReviseDate, " +
                                        "@C1Age1,@C1Age2,@C1Per,@C1Price,@C2Age1,@C2Age2,@C2Per,@C2Price,@C3Age1,@C3Age2,@C3Per,@C3Price,@C4Age1,@C4Age2,@C4Per,@C4Price) ";


                    // The parameter list mirrors the contract child insert, so any change to the
                    // SeldarioHotContChd columns has to be made in both methods.
                    try
                    {
                        dbClass.ExecuteNoneQuery(SQL,
                                                    new DataBaseParameter("@MasRecID", MasRecID),
                                                    new DataBaseParameter("@Period", dr.Period),
                                                    new DataBaseParameter("@BegDate", dr.BeginDate > System.DateTime.Today.AddYears(-10) ? (object)dr.BeginDate : DBNull.Value),
                                                    new DataBaseParameter("@EndDate", dr.EndDate > System.DateTime.Today.AddYears(-10) ? (object)dr.EndDate : DBNull.Value),
                                                    new DataBaseParameter("@PerType", dr.PeriodType),
                                                    new DataBaseParameter("@Adl", dr.Adult),
                                                    new DataBaseParameter("@Accom", dr.Accom),
                                                    new DataBaseParameter("@Room", dr.Room),
                                                    new DataBaseParameter("@Board", dr.Board),
                                                    new DataBaseParameter("@ReviseNo", dr.ReviseNo),
                                                    new DataBaseParameter("@ReviseDate", dr.ReviseDate),
                                                    new DataBaseParameter("@C1Age1", dr.Chd1Age1 > -1 ? (object)dr.Chd1Age1 : DBNull.Value),
                                                    new DataBaseParameter("@C1Age2", dr.Chd1Age2 > -1 ? (object)dr.Chd1Age2 : DBNull.Value),
                                                    new DataBaseParameter("@C1Per", dr.Chd1Percent > -1 ? (object)dr.Chd1Percent : DBNull.Value),
                                                    new DataBaseParameter("@C1Price", dr.Chd1Price > -1 ? (object)dr.Chd1Price : DBNull.Value),
                                                    new DataBaseParameter("@C2Age1", dr.Chd2Age1 > -1 ? (object)dr.Chd2Age1 : DBNull.Value),
                                                    new DataBaseParameter("@C2Age2", dr.Chd2Age2 > -1 ? (object)dr.Chd2Age2 : DBNull.Value),
                                                    new DataBaseParameter("@C2Per", dr.Chd2Percent > -1 ? (object)dr.Chd2Percent : DBNull.Value),
                                                    new DataBaseParameter("@C2Price", dr.Chd2Price > -1 ? (object)dr.Chd2Price : DBNull.Value),
                                                    new DataBaseParameter("@C3Age1", dr.Chd3Age1 > -1 ? (object)dr.Chd3Age1 : DBNull.Value),
                                                    new DataBaseParameter("@C3Age2", dr.Chd3Age2 > -1 ? (object)dr.Chd3Age2 : DBNull.Value),
                                                    new DataBaseParameter("@C3Per", dr.Chd3Percent > -1 ? (object)dr.Chd3Percent : DBNull.Value),
                                                    new DataBaseParameter("@C3Price", dr.Chd3Price > -1 ? (object)dr.Chd3Price : DBNull.Value),
                                                    new DataBaseParameter("@C4Age1", dr.Chd4Age1 > -1 ? (object)dr.Chd4Age1 : DBNull.Value),
                                                    new DataBaseParameter("@C4Age2", dr.Chd4Age2 > -1 ? (object)dr.Chd4Age2 : DBNull.Value),
                                                    new DataBaseParameter("@C4Per", dr.Chd4Percent > -1 ? (object)dr.Chd4Percent : DBNull.Value),
                                                    new DataBaseParameter("@C4Price", dr.Chd4Price > -1 ? (object)dr.Chd4Price : DBNull.Value));
                    }
                    catch (Exception ex)
                    {
                        // Rolls back the SPO header, room and child rows written so far, and
                        // returns the message without reaching the mail block.
                        dbClass.RollBackTransaction();
                        result = ex.Message;
                        return result;
                    }
                }
                #endregion


                #region Send Mail To Admins

                //Send e-mail to system admins
                try
                {
                    // Same swallowed-failure mail block as for contracts. Only the heading, the
                    // subject prefix and the "SPO Dates" label differ.
                    string SQL = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable dt = dbClass.ExecuteDataTable(SQL);
                    string mailList = dt.Rows[0]["SystemAdminMails"].ToString();

                    if (mailList != "")
                    {
                        string SQLmail = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable dtMail = dbClass.ExecuteDataTable(SQLmail);
                        string SMTPServer = dtMail.Rows[0]["SMTPServer"].ToString();
                        int SMTPPort = Convert.ToInt32(dtMail.Rows[0]["SMTPPort"].ToString());
                        string SMTPAccount = dtMail.Rows[0]["SMTPAccount"].ToString();
                        string SMTPPass = dtMail.Rows[0]["SMTPPass"].ToString();
                        string SMTPAuth = dtMail.Rows[0]["SMTPauth"].ToString();

                        if ((SMTPServer != "") && (SMTPAccount != "") && (SMTPPass != ""))
                        {
                            //Send E-Mail
                            System.Text.StringBuilder oBuilder = new System.Text.StringBuilder();
                            oBuilder.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel SPO</font></b></p>");
                            oBuilder.Append("<table border=\"0\">");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            // The supplier and hotel names are HTML-encoded because they come from
                            // the caller's header items.
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(SupplierName));
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(adiOtelAci));
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> SPO Dates:</font></b></td>");
                            oBuilder.AppendFormat("<td><b>{0} - {1}</b></td>", sozlesmeTarihBasi, sozlesmeTarihSonu);
                            oBuilder.Append("</tr>");
                            oBuilder.Append("</table>");

                            string mailMessage = oBuilder.ToString();
                            // The subject names the hotel of the last SPO header inserted, or ends
                            // after the prefix if there were none.
                            string konu = "New Hotel SPO for " + adiOtelAci;

                            // Converts semicolon separators to commas before handing the list to
                            // Mail.SendMail.
                            mailList = mailList.Replace(';', ',');
                            Mail.SendMail(SMTPAccount, mailList, konu, mailMessage, SMTPServer, SMTPPort, SMTPPass, null);
                        }
                    }

                }
                catch
                {
                }

                #endregion

                // Committed only after all three loops finished without error and the mail attempt
                // returned or had its failure swallowed.
                dbClass.CommitTransaction();
                result = "OK";
            }
            catch(Exception ex)
            {
                // Reports failures from opening, beginning, committing or iterating a null list as
                // the exception message, after rolling back.
                dbClass.RollBackTransaction();
                result = ex.Message;
            }
            finally
            {
                dbClass.CloseConnection();
            }

            return result;
        }
        #endregion

        #region WebMethodSendOtherSpo
        /// <summary>
        /// For sending Contract SPO
        /// </summary> 
        /// <param name="OtherSpoParams"></param>
        /// <param name="UserCode"></param>
        /// <param name="UserPass"></param>
        /// <returns></returns>
        [WebMethod(Description = "For sending Contract SPO (EB-DP-REB-LONG)")]
        public string SendOtherSpo(List<OtherSpo> OtherSpoParams, string UserCode, string UserPass)
        {
            //Check User
            string userOk = CheckService(UserCode, UserPass);
            // Rejects the caller with "CheckUser" before anything is written, exactly as the other
            // Send methods do.
            if (userOk != "OK")
            {
                return "CheckUser";
            }


            string result = "";

            DataBase dbClass = new DataBase(getConnString("GALVOTO"));

            

            try
            {
                dbClass.OpenConnection();
                // Other SPO rows have no header/detail split, so MasRecID is neither read nor
                // written here. Each item becomes one self-contained SeldarioHotOtherSPO row.
                dbClass.BeginTransaction(IsolationLevel.ReadUncommitted);

                //Variable for Send Mail
                string SupplierName = "";
                // The mail shows the reservation dates (ResBeginDate and ResEndDate) of the last
                // inserted item, not its sell dates.
                string adiOtelAci = "";
                string sozlesmeTarihBasi = "";
                string sozlesmeTarihSonu = "";

                // Items are inserted in list order. The first failing item ends the call and rolls
                // back every item inserted before it.
                foreach (OtherSpo dr in OtherSpoParams)
                    {
                        //Insert SeldarioHotOtherSPO
                        string SQL = " insert into SeldarioHotOtherSPO (SeldarioHotel,SeldarioHotelName,SeldarioTurop,SeldarioTuropName,SeldarioRoom,SeldarioRoomName,SeldarioAccom,SeldarioAccomName,SeldarioBoard,SeldarioBoardName, " +
	                                                              "SpoNo,SpoType,SellBegDate,SellEndDate,ResBegDate,ResEndDate,XStay,YPay,Price,ExtBedPrice,BoardPrice,PriceOpt,Remark, " +
	                                                              "PriceType,ChdRefAccom,ChdRefRoom,DaySpoType,EBSellPer,EBSellPrice,RecDate,EarlyApp,SpoOpt,EBChdOpt,SellPer,DaySpoRatio, " +
	                                                              "SellCur,Day1,Day2,SpeCode1,ContSpo,EarlyAppType,LongStayType,LongContDay,Completed,CompDate,CompUser,SendDate,CompSeason,SupplierName) " +
                                     " Values (@SeldarioHotel,@SeldarioHotelName,@SeldarioTurop,@SeldarioTuropName,@SeldarioRoom,@SeldarioRoomName,@SeldarioAccom,@SeldarioAccomName,@SeldarioBoard,@SeldarioBoardName, " +
		                                        "@SpoNo,@SpoType,@SellBegDate,@SellEndDate,@ResBegDate,@ResEndDate,@XStay,@YPay,@Price,@ExtBedPrice,@BoardPrice,@PriceOpt,@Remark, " +
		                                        "@PriceType,@ChdRefAccom,@ChdRefRoom,@DaySpoType,@EBSellPer,@EBSellPrice,@RecDate,@EarlyApp,@SpoOpt,@EBChdOpt,@SellPer,@DaySpoRatio, " +
		                                        "@SellCur,@Day1,@Day2,@SpeCode1,@ContSpo,@EarlyAppType,@LongStayType,@LongContDay,0,Null,Null,GETDATE(),Null,@SupplierName) ";
                        // The statement fixes Completed to 0, CompDate, CompUser and CompSeason to
                        // NULL, and SendDate to the server time. The item's Hotel, Operator, Room,
                        // Accom and Board codes and names go into the Seldario-prefixed columns.
                        try
                        {
                            // Values that can be absent use the -1 marker: XStay, YPay, the three
                            // prices, PriceOpt, DaySpoType, EB percent and price, SellPercent,
                            // DaySpoRatio, Day1 and Day2. For example, XStay 7 with YPay 6 stores
                            // both numbers, while YPay -1 stores NULL. AdultPrice is written to
                            // the Price column. Codes, dates, flags and text are passed as they
                            // arrive.
                            dbClass.ExecuteNoneQuery(SQL,
                                                        new DataBaseParameter("@SeldarioHotel", dr.Hotel),
                                                        new DataBaseParameter("@SeldarioHotelName", dr.HotelName),
                                                        new DataBaseParameter("@SeldarioTurop", dr.Operator),
                                                        new DataBaseParameter("@SeldarioTuropName", dr.OperatorName),
                                                        new DataBaseParameter("@SeldarioRoom", dr.Room),
                                                        new DataBaseParameter("@SeldarioRoomName", dr.RoomName),
                                                        new DataBaseParameter("@SeldarioAccom", dr.Accom),
                                                        new DataBaseParameter("@SeldarioAccomName", dr.AccomName),
                                                        new DataBaseParameter("@SeldarioBoard", dr.Board),
                                                        new DataBaseParameter("@SeldarioBoardName", dr.BoardName),
                                                        new DataBaseParameter("@SpoNo", dr.SpoNo),
                                                        new DataBaseParameter("@SpoType", dr.SpoType),
                                                        new DataBaseParameter("@SellBegDate", dr.SellBeginDate),
                                                        new DataBaseParameter("@SellEndDate", dr.SellEndDate),
                                                        new DataBaseParameter("@ResBegDate", dr.ResBeginDate),
                                                        new DataBaseParameter("@ResEndDate", dr.ResEndDate),
                                                        new DataBaseParameter("@XStay", dr.XStay > -1 ? (object)dr.XStay : DBNull.Value),
                                                        new DataBaseParameter("@YPay", dr.YPay > -1 ? (object)dr.YPay : DBNull.Value),
                                                        new DataBaseParameter("@Price", dr.AdultPrice > -1 ? (object)dr.AdultPrice : DBNull.Value),
                                                        new DataBaseParameter("@ExtBedPrice", dr.ExtBedPrice > -1 ? (object)dr.ExtBedPrice : DBNull.Value),
                                                        new DataBaseParameter("@BoardPrice", dr.BoardPrice > -1 ? (object)dr.BoardPrice : DBNull.Value),
                                                        new DataBaseParameter("@PriceOpt", dr.PriceOpt > -1 ? (object)dr.PriceOpt : DBNull.Value),
                                                        new DataBaseParameter("@Remark", dr.Remark),
                                                        new DataBaseParameter("@PriceType", dr.PriceType),
                                                        new DataBaseParameter("@ChdRefAccom", dr.ChdRefAccom),
                                                        new DataBaseParameter("@ChdRefRoom", dr.ChdRefRoom),
                                                        new DataBaseParameter("@DaySpoType", dr.DaySpoType > -1 ? (object)dr.DaySpoType : DBNull.Value),
                                                        new DataBaseParameter("@EBSellPer", dr.EBPercent > -1 ? (object)dr.EBPercent : DBNull.Value),
                                                        new DataBaseParameter("@EBSellPrice", dr.EBPrice > -1 ? (object)dr.EBPrice : DBNull.Value),
                                                        new DataBaseParameter("@RecDate", dr.RecDate),
                                                        new DataBaseParameter("@EarlyApp", dr.EarlyApp),
                                                        new DataBaseParameter("@SpoOpt", dr.SpoOpt),
                                                        new DataBaseParameter("@EBChdOpt", dr.EBChdOpt),
                                                        new DataBaseParameter("@SellPer", (dr.SellPercent > -1) ? (object)dr.SellPercent : DBNull.Value),
                                                        new DataBaseParameter("@DaySpoRatio", dr.DaySpoRatio > -1 ? (object)dr.DaySpoRatio : DBNull.Value),
                                                        new DataBaseParameter("@SellCur", dr.SellCurrency),
                                                        new DataBaseParameter("@Day1", dr.Day1 > -1 ? (object)dr.Day1 : DBNull.Value),
                                                        new DataBaseParameter("@Day2", dr.Day2 > -1 ? (object)dr.Day2 : DBNull.Value),
                                                        new DataBaseParameter("@SpeCode1", dr.SpecialCode1),
                                                        new DataBaseParameter("@ContSpo", dr.ContSpo),
                                                        new DataBaseParameter("@EarlyAppType", dr.EarlyAppType),
                                                        new DataBaseParameter("@LongStayType", dr.LongStayType),
                                                        new DataBaseParameter("@LongContDay", dr.LongContDay),
                                                        new DataBaseParameter("@SupplierName", dr.SupplierName));


                            SupplierName = dr.SupplierName;
                            adiOtelAci = dr.HotelName;
                            // The reservation dates are converted inside the insert's try, so an
                            // unconvertible date rolls back every row of this call and returns the
                            // conversion error.
                            sozlesmeTarihBasi = Convert.ToDateTime(dr.ResBeginDate).ToString("dd.MM.yyyy");
                            sozlesmeTarihSonu = Convert.ToDateTime(dr.ResEndDate).ToString("dd.MM.yyyy");
                        }
                        catch(Exception ex)
                        {
                            // Rolls back all other SPO rows already written in this call and
                            // returns the exception message.
                            dbClass.RollBackTransaction();
                            result = ex.Message;
                            return result;
                        }
                    }
               

                #region Send Mail To Admins

                //Send e-mail to system admins
                try
                {
                    // The mail block is identical to the SPO one, including the "New Hotel SPO"
                    // heading. Its failures are swallowed and do not stop the commit.
                    string SQL = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable dt = dbClass.ExecuteDataTable(SQL);
                    string mailList = dt.Rows[0]["SystemAdminMails"].ToString();

                    if (mailList != "")
                    {
                        string SQLmail = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable dtMail = dbClass.ExecuteDataTable(SQLmail);
                        string SMTPServer = dtMail.Rows[0]["SMTPServer"].ToString();
                        int SMTPPort = Convert.ToInt32(dtMail.Rows[0]["SMTPPort"].ToString());
                        string SMTPAccount = dtMail.Rows[0]["SMTPAccount"].ToString();
                        string SMTPPass = dtMail.Rows[0]["SMTPPass"].ToString();
                        string SMTPAuth = dtMail.Rows[0]["SMTPauth"].ToString();

                        if ((SMTPServer != "") && (SMTPAccount != "") && (SMTPPass != ""))
                        {
                            //Send E-Mail
                            System.Text.StringBuilder oBuilder = new System.Text.StringBuilder();
                            oBuilder.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel SPO</font></b></p>");
                            oBuilder.Append("<table border=\"0\">");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            // Caller-supplied names are HTML-encoded before being placed in the
                            // body.
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(SupplierName));
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(adiOtelAci));
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> SPO Dates:</font></b></td>");
                            oBuilder.AppendFormat("<td><b>{0} - {1}</b></td>", sozlesmeTarihBasi, sozlesmeTarihSonu);
                            oBuilder.Append("</tr>");
                            oBuilder.Append("</table>");

                            string mailMessage = oBuilder.ToString();
                            string konu = "New Hotel SPO for " + adiOtelAci;

                            // Semicolons in the stored admin list are turned into commas before
                            // sending.
                            mailList = mailList.Replace(';', ',');
                            Mail.SendMail(SMTPAccount, mailList, konu, mailMessage, SMTPServer, SMTPPort, SMTPPass, null);
                        }
                    }
                }
                catch
                {
                }

                #endregion

                // Commits every other SPO row together, after the mail attempt.
                dbClass.CommitTransaction();
                result = "OK";
            }
            catch(Exception ex)
            {
                // Rolls back on failures outside the per-item catch, such as a null OtherSpoParams
                // list or a failed commit.
                dbClass.RollBackTransaction();
                result = ex.Message;
            }
            finally
            {
                dbClass.CloseConnection();
            }

            return result;
        }
        #endregion

        #region WebMethodSendStopSale
        /// <summary>
        /// For sending Stop Sale
        /// </summary>
        /// <param name="UserCode"></param>
        /// <param name="UserPass"></param>
        /// <param name="StopSaleParams"></param>
        /// <returns></returns>
        [WebMethod(Description = "For sending Stop Sale")]
        public string SendStopSale(string UserCode, string UserPass, List<StopSale> StopSaleParams)
        {
            //Check User
            string userOk = CheckService(UserCode, UserPass);
            // In this method the credentials come before the list parameter, unlike the other Send
            // methods. Rejection still returns "CheckUser" before any write.
            if (userOk != "OK")
            {
                return "CheckUser";
            }


            string result = "";

            DataBase dbClass = new DataBase(getConnString("GALVOTO"));


            try
            {
                dbClass.OpenConnection();
                // Each stop sale item is inserted and then mailed on its own, inside the same
                // transaction that is committed once at the end.
                dbClass.BeginTransaction(IsolationLevel.ReadUncommitted);


                // Items are processed in list order. A failure on one item ends the loop and
                // discards the rows of all earlier items.
                foreach(StopSale dr in StopSaleParams)
                    {
                        //Insert SeldarioHotStopSale
                        string SQL = " insert into SeldarioHotStopSale (SeldarioHotel, SeldarioHotelName, SeldarioTurop, SeldarioTuropName, SeldarioRoom, SeldarioRoomName, SeldarioAccom, SeldarioAccomName, " +
                                                                "BegDate, EndDate, PubDate, Remark, Completed, SendDate, AllotTypeChk, SupplierName) " +
                                     " Values (@SeldarioHotel, @SeldarioHotelName, @SeldarioTurop, @SeldarioTuropName, @SeldarioRoom, @SeldarioRoomName, @SeldarioAccom, @SeldarioAccomName, " +
	                                            "@BegDate, @EndDate, Null, @Remark, 0, GetDate(),@AllotTypeChk, @SupplierName) ";
                        // PubDate is written as NULL, Completed as 0 and SendDate as the server
                        // time. ValidGuarantyContract is written to the AllotTypeChk column.
                        try
                        {
                            dbClass.ExecuteNoneQuery(SQL,
                                                        new DataBaseParameter("@SeldarioHotel", dr.Hotel),
                                                        new DataBaseParameter("@SeldarioHotelName", dr.HotelName),
                                                        new DataBaseParameter("@SeldarioTurop", dr.Operator),
                                                        new DataBaseParameter("@SeldarioTuropName", dr.OperatorName),
                                                        new DataBaseParameter("@SeldarioRoom", dr.Room),
                                                        new DataBaseParameter("@SeldarioRoomName", dr.RoomName),
                                                        new DataBaseParameter("@SeldarioAccom", dr.Accom),
                                                        new DataBaseParameter("@SeldarioAccomName", dr.AccomName),
                                                        new DataBaseParameter("@BegDate", dr.BeginDate),
                                                        new DataBaseParameter("@EndDate", dr.EndDate),
                                                        new DataBaseParameter("@Remark", dr.Remark),
                                                        new DataBaseParameter("@AllotTypeChk", dr.ValidGuarantyContract),
                                                        new DataBaseParameter("@SupplierName", dr.SupplierName));
                        }
                        catch(Exception ex)
                        {
                            // Rolling back here also undoes stop sales whose notification mails
                            // were already sent in earlier iterations.
                            dbClass.RollBackTransaction();
                            result = ex.Message;
                            return result;
                        }

                        //-----------------------------------------------------------
                        //Variable for Send Mail
                        string SupplierName = dr.SupplierName;
                        // These values come from the current item and are local to this iteration,
                        // so each mail describes exactly the row just inserted. The date
                        // conversions sit outside both inner try blocks, so an unconvertible date
                        // goes to the outer catch, which also rolls back and returns the message.
                        string adiOtelAci = dr.HotelName;
                        string stopSaleAdiAci = dr.RoomName;
                        string stopSaleKonaklamaAdiAci = dr.AccomName;
                        string sozlesmeTarihBasi = Convert.ToDateTime(dr.BeginDate).ToString("dd.MM.yyyy");
                        string sozlesmeTarihSonu = Convert.ToDateTime(dr.EndDate).ToString("dd.MM.yyyy");
                        string stopSaleNot = dr.Remark;

                        //Send e-mail to system admins
                        try
                        {
                            // The admin list, and the SMTP settings when a list exists, are
                            // queried again for every item. That means up to two extra queries and
                            // one separate mail per stop sale.
                            string SQLa = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                            DataTable dtA = dbClass.ExecuteDataTable(SQLa);
                            string mailList = dtA.Rows[0]["SystemAdminMails"].ToString();

                            if (mailList != "")
                            {
                                string SQLmail = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                                DataTable dtMail = dbClass.ExecuteDataTable(SQLmail);
                                string SMTPServer = dtMail.Rows[0]["SMTPServer"].ToString();
                                int SMTPPort = Convert.ToInt32(dtMail.Rows[0]["SMTPPort"].ToString());
                                string SMTPAccount = dtMail.Rows[0]["SMTPAccount"].ToString();
                                string SMTPPass = dtMail.Rows[0]["SMTPPass"].ToString();
                                string SMTPAuth = dtMail.Rows[0]["SMTPauth"].ToString();

                                if ((SMTPServer != "") && (SMTPAccount != "") && (SMTPPass != ""))
                                {
                                    //Send E-Mail
                                    System.Text.StringBuilder oBuilder = new System.Text.StringBuilder();
                                    // Unlike the other mails, this one lists room, accommodation,
                                    // dates and remark, and has no supplier row. Every
                                    // caller-supplied text is HTML-encoded.
                                    oBuilder.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Stop Sale</font></b></p>");
                                    oBuilder.Append("<table border=\"0\">");
                                    oBuilder.Append("<tr>");
                                    oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                                    oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(adiOtelAci));
                                    oBuilder.Append("</tr>");
                                    oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                    oBuilder.Append("<tr>");
                                    oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Room :</font></b></td>");
                                    oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(stopSaleAdiAci));
                                    oBuilder.Append("</tr>");
                                    oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                    oBuilder.Append("<tr>");
                                    oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Accomodation :</font></b></td>");
                                    oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(stopSaleKonaklamaAdiAci));
                                    oBuilder.Append("</tr>");
                                    oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                    oBuilder.Append("<tr>");
                                    oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Stop Sale Dates:</font></b></td>");
                                    oBuilder.AppendFormat("<td><b>{0} - {1}</b></td>", sozlesmeTarihBasi, sozlesmeTarihSonu);
                                    oBuilder.Append("</tr>");
                                    oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                                    oBuilder.Append("<tr>");
                                    oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Remark :</font></b></td>");
                                    oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(stopSaleNot));
                                    oBuilder.Append("</tr>");
                                    oBuilder.Append("</table>");

                                    string mailMessage = oBuilder.ToString();
                                    string konu = "New Stop Sale for " + adiOtelAci;

                                    // Semicolons in the admin list become commas before each
                                    // per-item send.
                                    mailList = mailList.Replace(';', ',');
                                    Mail.SendMail(SMTPAccount, mailList, konu, mailMessage, SMTPServer, SMTPPort, SMTPPass, null);
                                }
                            }

                        }
                        catch
                        {
                        }

                        //----------------------------------------------------------
                        
                    }
                

                // The single commit for all items comes after every item's mail has already been
                // attempted.
                dbClass.CommitTransaction();
                result = "OK";
            }
            catch(Exception ex)
            {
                // Reached when the transaction cannot start or commit, when the list is null, or
                // when a date conversion for the mail fails. All of these roll back every stop
                // sale of this call.
                dbClass.RollBackTransaction();
                result = ex.Message;
            }
            finally
            {
                // Closes the connection after the commit, after a rollback, or after an early
                // return from the insert catch.
                dbClass.CloseConnection();
            }

            return result;
        }
        #endregion

        #region WebMethodSendExtraService
        /// <summary>
        /// For sending Extra Service
        /// </summary>
        /// <param name="ExtSrvParams"></param>
        /// <param name="UserCode"></param>
        /// <param name="UserPass"></param>
        /// <returns></returns>
        [WebMethod(Description = "For sending Extra Service")]
        public string SendExtraService(List<ExtraService> ExtSrvParams, string UserCode, string UserPass)
        {
            //Check User
            string userOk = CheckService(UserCode, UserPass);
            // Returns "CheckUser" before any write when CheckService does not answer "OK".
            if (userOk != "OK")
            {
                return "CheckUser";
            }


            string result = "";

            DataBase dbClass = new DataBase(getConnString("GALVOTO"));


            try
            {
                dbClass.OpenConnection();
                // All extra service items of the call share this one transaction and are committed
                // or rolled back together.
                dbClass.BeginTransaction(IsolationLevel.ReadUncommitted);

                //Variable for Send Mail
                string SupplierName = "";
                string adiOtelAci = "";
                string sozlesmeTarihBasi = "";
                string sozlesmeTarihSonu = "";

                // Each item becomes one SeldarioHotExtSrv row. The first failing item discards the
                // rows of the items inserted before it.
                foreach(ExtraService dr in ExtSrvParams)
                    {
                        //Insert SeldarioHotExtSrv
                        string SQL = " insert into SeldarioHotExtSrv (ExtSrv,ExtSrvName,SellBegDate,SellEndDate,BegDate,EndDate,DateType,PrType,MinStay, " +
	                                                            "SeldarioHotel,SeldarioHotelName,SeldarioTurop,SeldarioTuropName,Cur,AdlPrice,ChdAge1,ChdAge2,ChdPrice,FirstChdFree, " +
	                                                            "InfAge1,InfAge2,InfPrice,FirstInfFree,Completed,CompDate,CompUser,SendDate,CompRemark,SupplierName) " +
                                     " Values (@ExtSrv,@ExtSrvName,@SellBegDate,@SellEndDate,@BegDate,@EndDate,@DateType,@PrType,@MinStay, " +
	                                            "@SeldarioHotel,@SeldarioHotelName,@SeldarioTurop,@SeldarioTuropName,@Cur,@AdlPrice,@ChdAge1,@ChdAge2,@ChdPrice,@FirstChdFree, " +
	                                            "@InfAge1,@InfAge2,@InfPrice,@FirstInfFree,0,Null,Null,GETDATE(),Null,@SupplierName)";


                        // The statement fixes Completed to 0, CompDate, CompUser and CompRemark to
                        // NULL, and SendDate to the server time. FirstChdFree and FirstInfFree are
                        // bound to DBNull.Value for every row, whatever the caller sends.
                        try
                        {
                            // MinStay, the adult price, the two child ages and child price, and
                            // the two infant ages and infant price use the -1 marker. For example,
                            // ChdAge1 2 and ChdAge2 12 store both values, while ChdPrice -1 stores
                            // NULL. PriceType goes to the PrType column and Currency to Cur.
                            dbClass.ExecuteNoneQuery(SQL,
                                                        new DataBaseParameter("@ExtSrv", dr.ExtSrvCode),
                                                        new DataBaseParameter("@ExtSrvName", dr.ExtSrvName),
                                                        new DataBaseParameter("@SellBegDate", dr.SellBeginDate),
                                                        new DataBaseParameter("@SellEndDate", dr.SellEndDate),
                                                        new DataBaseParameter("@BegDate", dr.BeginDate),
                                                        new DataBaseParameter("@EndDate", dr.EndDate),
                                                        new DataBaseParameter("@DateType", dr.DateType),
                                                        new DataBaseParameter("@PrType", dr.PriceType),
                                                        new DataBaseParameter("@MinStay", dr.MinStay > -1 ? (object)dr.MinStay : DBNull.Value),
                                                        new DataBaseParameter("@SeldarioHotel", dr.Hotel),
                                                        new DataBaseParameter("@SeldarioHotelName", dr.HotelName),
                                                        new DataBaseParameter("@SeldarioTurop", dr.Operator),
                                                        new DataBaseParameter("@SeldarioTuropName", dr.OperatorName),
                                                        new DataBaseParameter("@Cur", dr.Currency),
                                                        new DataBaseParameter("@AdlPrice", dr.AdultPrice > -1 ? (object)dr.AdultPrice : DBNull.Value),
                                                        new DataBaseParameter("@ChdAge1", dr.ChdAge1 > -1 ? (object)dr.ChdAge1 : DBNull.Value),
                                                        new DataBaseParameter("@ChdAge2", dr.ChdAge2 > -1 ? (object)dr.ChdAge2 : DBNull.Value),
                                                        new DataBaseParameter("@ChdPrice", dr.ChdPrice > -1 ? (object)dr.ChdPrice : DBNull.Value),
                                                        new DataBaseParameter("@FirstChdFree", DBNull.Value),
                                                        new DataBaseParameter("@InfAge1", dr.InfAge1 > -1 ? (object)dr.InfAge1 : DBNull.Value),
                                                        new DataBaseParameter("@InfAge2", dr.InfAge2 > -1 ? (object)dr.InfAge2 : DBNull.Value),
                                                        new DataBaseParameter("@InfPrice", dr.InfPrice > -1 ? (object)dr.InfPrice : DBNull.Value),
                                                        new DataBaseParameter("@FirstInfFree", DBNull.Value),
                                                        new DataBaseParameter("@SupplierName", dr.SupplierName));

                            SupplierName = dr.SupplierName;
                            adiOtelAci = dr.HotelName;
                            // The mail shows the service dates (BeginDate and EndDate) of the last
                            // inserted item. The conversions are inside the insert's try, so a bad
                            // date rolls back the whole call.
                            sozlesmeTarihBasi = Convert.ToDateTime(dr.BeginDate).ToString("dd.MM.yyyy");
                            sozlesmeTarihSonu = Convert.ToDateTime(dr.EndDate).ToString("dd.MM.yyyy");
                        }
                        catch(Exception ex)
                        {
                            // Rolls back every extra service row of this call and returns the
                            // exception message.
                            dbClass.RollBackTransaction();
                            result = ex.Message;
                            return result;
                        }
                    }


                #region Send Mail To Admins

                //Send e-mail to system admins
                try
                {
                    // Same swallowed-failure mail block as the other methods, with the heading,
                    // subject and date label changed for extra services.
                    string SQL = "Select SystemAdminMails from ParamSystem (NOLOCK) Where Market = ''";
                    DataTable dt = dbClass.ExecuteDataTable(SQL);
                    string mailList = dt.Rows[0]["SystemAdminMails"].ToString();

                    if (mailList != "")
                    {
                        string SQLmail = "Select SMTPServer, SMTPPort, SMTPAccount, SMTPPass, SMTPauth From ParamSystem (NOLOCK) where Market='' ";
                        DataTable dtMail = dbClass.ExecuteDataTable(SQLmail);
                        string SMTPServer = dtMail.Rows[0]["SMTPServer"].ToString();
                        int SMTPPort = Convert.ToInt32(dtMail.Rows[0]["SMTPPort"].ToString());
                        string SMTPAccount = dtMail.Rows[0]["SMTPAccount"].ToString();
                        string SMTPPass = dtMail.Rows[0]["SMTPPass"].ToString();
                        string SMTPAuth = dtMail.Rows[0]["SMTPauth"].ToString();

                        if ((SMTPServer != "") && (SMTPAccount != "") && (SMTPPass != ""))
                        {
                            //Send E-Mail
                            System.Text.StringBuilder oBuilder = new System.Text.StringBuilder();
                            oBuilder.Append("<p align=\"center\"><b><font color=\"#000000\" size=\"4\">New Hotel Extra Service</font></b></p>");
                            oBuilder.Append("<table border=\"0\">");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Supplier Name :</font></b></td>");
                            // The supplier and hotel names are HTML-encoded because they come from
                            // the caller's items.
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(SupplierName));
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Hotel Name :</font></b></td>");
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", HttpUtility.HtmlEncode(adiOtelAci));
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Extra Service Dates:</font></b></td>");
                            oBuilder.AppendFormat("<td><b>{0} - {1}</b></td>", sozlesmeTarihBasi, sozlesmeTarihSonu);
                            oBuilder.Append("</tr>");
                            oBuilder.Append("<tr style='height:5px'><td></td><td></td></tr>");
                            oBuilder.Append("<tr>");
                            oBuilder.Append("<td width=\"120px\" style='text-align:right' bgcolor=\"#FF6600\"><b><font color=\"#FFFFFF\"> Note :</font></b></td>");
                            // The note is fixed text, not taken from the items, so every extra
                            // service mail carries the same note.
                            oBuilder.AppendFormat("<td><b>{0}</b></td>", "This extra service is Compulsory.");
                            oBuilder.Append("</tr>");
                            oBuilder.Append("</table>");

                            string mailMessage = oBuilder.ToString();
                            string konu = "New Hotel Extra Service for " + adiOtelAci;

                            // Converts the admin list's semicolon separators to commas before
                            // sending.
                            mailList = mailList.Replace(';', ',');
                            Mail.SendMail(SMTPAccount, mailList, konu, mailMessage, SMTPServer, SMTPPort, SMTPPass, null);
                        }
                    }
                }
                catch
                {
                }

                #endregion

                // Commits all extra service rows once the loop and the mail attempt have finished.
                dbClass.CommitTransaction();
                result = "OK";
            }
            catch(Exception ex)
            {
                // Rolls back on failures outside the per-item catch, such as a null ExtSrvParams
                // list or a commit error, and reports the exception message.
                dbClass.RollBackTransaction();
                result = ex.Message;
            }
            finally
            {
                // Closes the write connection on every path, including the early return from the
                // insert catch.
                dbClass.CloseConnection();
            }

            return result;
        }
        #endregion
    }
}
