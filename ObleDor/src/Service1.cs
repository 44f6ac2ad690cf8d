using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using WELTAZO;

namespace ObleDor
{
    /// <summary>
    /// Summary description for Service1
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public partial class Service1 : System.Web.Services.WebService
    {
        public int MasRecID = 0;

        /// <summary>
        /// Looks up a connection string by name in the XML file under the site's Data folder,
        /// taking the first row whose "name" column equals dbName exactly and returning its
        /// "connstr" value, or an empty string if no row matches.
        /// </summary>
        protected string getConnString(string dbName)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(Server.MapPath("~/Data/database.xml"));
            string ConnString = "";
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (dr["name"].ToString() == dbName)
                {
                    ConnString = dr["connstr"].ToString();
                    break;
                }
            }
            return ConnString;
        }

        /// <summary>
        /// Returns "OK" only when a Supplier row matches both the code and password, its
        /// AllowSendRes is "Y" and its SendType is "3"; every other outcome, including any
        /// exception, returns "NO".
        /// </summary>
        [WebMethod]
        public string CheckService(string UserName, string Pass)
        {
            String strConn = getConnString("GALVOTO");
            DataBase dbLocal = new DataBase(strConn);
            string ReturnStr = "NO";
            string vAllowSendRes = "";
            string vSendType = "";

            // Only the first comma-separated entry is checked, so "A01,B02" is validated as
            // supplier "A01".
            string[] arrUser = UserName.Split(',');
            string strSql;
            DataTable dtSpl;
            try
            {
                dbLocal.OpenConnection();
                strSql = @"Select Code, AllowSendRes, SendType, ConPas from Supplier (Nolock) Where Code=@Code and ConPas=@ConPas";
                dtSpl = dbLocal.ExecuteDataTable(strSql, new DataBaseParameter("@Code", arrUser[0]), new DataBaseParameter("@ConPas", Pass));
                if (dtSpl.Rows.Count == 0)
                {
                    ReturnStr = "NO";
                }
                else
                {
                    vAllowSendRes = dtSpl.Rows[0]["AllowSendRes"].ToString();
                    vSendType = dtSpl.Rows[0]["SendType"].ToString();

                    if (vAllowSendRes != "Y" || vSendType != "3")
                    {
                        ReturnStr = "NO";
                    }
                    else
                    {
                        ReturnStr = "OK";
                    }
                }
                return ReturnStr;
            }
            catch
            {
                return ReturnStr;
            }
            finally
            {
                // Runs on every exit path, including the returns inside try and catch, so the
                // connection is always closed.
                dbLocal.CloseConnection();
            }

        }
        /// <summary>
        /// 發送回團確認檔
        /// </summary>
        /// <param name="ResNo">要回傳的團號</param>
        /// <param name="UserCode">'供應商代號'</param>
        /// <param name="UserPass">供應商密碼</param>
        [WebMethod]
        public string UpdSendSupp(string ResNo,string UserCode ,string UserPass)
        {
            // Each comma-separated supplier code must pass CheckService with the same password;
            // the first failing code stops the call with "CheckUser" before any connection is
            // opened here.
            foreach (string code in UserCode.Split(','))
            {
                if (CheckService(code, UserPass) != "OK")
                {
                    return "CheckUser";
                }
            }

            String strConn = getConnString("GALVOTO");
            DataBase dbLocal = new DataBase(strConn);
            dbLocal.OpenConnection();
            // All logging and updates below share this one transaction and are kept only by the
            // commit at the end.
            dbLocal.BeginTransaction(IsolationLevel.ReadUncommitted);
            string strSql = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
            DataTable dtParamSystem = dbLocal.ExecuteDataTable(strSql);
            // Takes the first ParamSystem row with an empty or null Market; that value selects the
            // optional behaviours below.
            string iTourCode = dtParamSystem.Rows[0][0].ToString();

            // For this setting, ResNo may carry a prefix such as "srv,db,user,ip|||R1,R2": the
            // four account fields and "R1,R2" are logged, and ResNo becomes "R1,R2" for the
            // updates.
            if (iTourCode == "0970801" && ResNo.IndexOf("|||") > -1)
            {
                string[] arrRes = ResNo.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
                string[] arrAccount = (arrRes[0]).Split(',');
                dbLocal.ExecuteNoneQuery(string.Format( "insert into UpdSendSuppLog( ServerName, DataBaseName, UserName, IpAddr, ResNo )Values ( '{0}', '{1}', '{2}', '{3}', '{4}') "
                    , arrAccount[0].Replace("'", "''"), arrAccount[1].Replace("'", "''"), arrAccount[2].Replace("'", "''"), arrAccount[3].Replace("'", "''"), arrRes[1].Replace("'","''")  ));
                ResNo = arrRes[1];
            }

            string[] arrUser = UserCode.Split(',');
            string Userstr = "";

            foreach (string code in arrUser)
            {
                // A code longer than 10 characters rolls back the open transaction and returns
                // null without changing anything.
                if (code.Length > 10)
                {
                    dbLocal.RollBackTransaction();
                    dbLocal.CloseConnection();
                    return null;
                }
                if (Userstr != "")
                {
                    Userstr += ",";
                }
                // Each code is wrapped in single quotes with embedded quotes doubled, so "A01,B02"
                // becomes "'A01','B02'" for the IN clause.
                Userstr += "'" + code.Replace("'", "''") + "'";
            }

            string ResNoList = QuoteList(ResNo);

            try
            {
                //會需要更新委託書發送見：ResService.SendSupplier='S' ，及回傳團確認檔，ResMain.SendInComing='S'
                strSql = " Update ResService Set SendSupplier = 'S' , SendSupplierDate = GETDATE() "
                    + " Where (Select dbo.IsEmpty(s.HandlingSupplier, s.Code) From Supplier s Where s.Code = ResService.Supplier) in (" + Userstr + ") "
                    + " and ResNo in (" + ResNoList + ") ";
                dbLocal.ExecuteNoneQuery(strSql);

                // For this setting, FLIGHT services of the same reservations are also marked sent,
                // whatever their supplier.
                if (iTourCode == "0970301")
                {
                    strSql = " Update ResService Set SendSupplier = 'S' , SendSupplierDate = GETDATE() " 
                            + " Where ServiceType = 'FLIGHT' and ResNo in (" + ResNoList + ") ";
                    dbLocal.ExecuteNoneQuery(strSql);
                }

                 //Context_Info 0x4321 可略過 TRG_ResMain_Upd 之 事件觸發控管 -- 但還是會做 ResMain 的更新， SendInComing 本來就空白時 --  不會受影響 
                strSql = " SET CONTEXT_INFO 0x4321 " 
                    + " Update ResMain Set SendInComing = 'S' , SendInComingDate = GETDATE() "
                    + " Where ResNo in (" + ResNoList + ") "
                    + " SET CONTEXT_INFO 0x0 ";
                dbLocal.ExecuteNoneQuery(strSql);


            }
            catch (Exception ex)
            {
                // Any failure in the three updates undoes all of them, including the log row, and
                // the exception message is returned to the caller.
                dbLocal.RollBackTransaction();
                dbLocal.CloseConnection();
                return ex.Message;
            }

            // Commits only after all updates succeed; "OK" means the reservations were marked.
            dbLocal.CommitTransaction();
            dbLocal.CloseConnection();
            return "OK";
        }

        /// <summary>
        /// Builds a quoted SQL list from comma-separated values: empty entries are dropped, each
        /// value is trimmed of spaces and then of surrounding single quotes, and inner quotes are
        /// doubled.
        /// </summary>
        private static string QuoteList(string values)
        {
            string result = "";
            foreach (string value in values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (result != "")
                {
                    result += ",";
                }
                // Example: " R1, 'R2' ,," gives the entries " R1" and " 'R2' ", which become
                // "'R1','R2'"; an input with no non-empty entries yields an empty string.
                result += "'" + value.Trim().Trim('\'').Replace("'", "''") + "'";
            }
            return result;
        }

    }
}
