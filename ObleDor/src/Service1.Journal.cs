/*
 * Exposes two web methods over the Journal table. GetJournal returns rows with CP = 'C' that are
 * not yet marked as sent. UpdSendJournal sets SendToAcc = 1 on the given record ids, which drops
 * those rows from later GetJournal results. Both methods check the caller with CheckService first
 * and report a refusal through their return value rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace ObleDor
{
    public partial class Service1 : System.Web.Services.WebService
    {
        [WebMethod]
        public List<TTVJournalItem> GetJournal(DateTime PayDate1, DateTime PayDate2, string Market, string UserCode, string UserPass)
        {
            string connStr = getConnString("GALVOTO");
            WELTAZO.DataBase DB = new WELTAZO.DataBase(connStr);
            List<TTVJournalItem> item = new List<TTVJournalItem>();
            // Null, blank or whitespace-only Market means no market filter. This one flag decides
            // both the SQL text and whether @Market is added, so the two stay in step. The value
            // is passed to the query untrimmed.
            bool isMarketNotEmpty = (Market != null && Market.Trim() != "");
            // A failed check returns the empty list, so a caller cannot tell a refusal from a date
            // range with no rows. The connection object already exists here but has not been
            // opened.
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return item;
            }

            try
            {
                DB.OpenConnection();
                
                // BETWEEN includes both PayDate ends. The CASE turns PayCat 0 to 4 into a single
                // letter. Any other PayCat, or no PayType row matching the journal's market and
                // code, leaves PayType NULL.
                string sqlString = @" select 
                                        J.RecID, J.Market, J.Office, J.CP, J.AccountType, J.Account, J.PayDate, /*J.PayType,*/
                                        CASE WHEN pt.PayCat = 0 THEN  'N' 
                                             WHEN pt.PayCat = 1 THEN  'H'
                                             WHEN pt.PayCat = 2 THEN  'C'
                                             WHEN pt.PayCat = 3 THEN  'K'
                                             WHEN pt.PayCat = 4 THEN  'S' END AS PayType,
                                         J.Amount, J.Cur, J.Allocated, J.OppAccount, J.InvoiceSerial, J.InvoiceNo, J.InvoiceDate, 
                                        J.UseInvRate, J.ReceiptSerial, J.ReceiptNo, J.ReceiptDate, J.ReceiptPrt, J.AllocStat, 
                                        J.FixExRate, J.FixExCur, J.Locked, J.Status, J.CrtDate, J.CrtUser, J.ChgDate, 
                                        J.ChgUser, J.BankComPerc, J.PayAmount, J.SendToAcc, J.Remain, J.RecType, J.InvPaidRate, 
                                        J.InvPaidAmount, J.CCNo, J.CCTypeID, J.CCBank, J.CCExpDate, J.CCSecNo, J.InstalNum, J.PosType,
                                        J.PayNo, J.TrfNo, J.TaxAccNo, J.CrtAgency, J.ChgAgency, J.ClientName, J.ClientAddress, 
                                        J.ClientZip, J.ClientCity, J.ClientCountry, J.CCHolder, J.TaxOffice, J.Reference, J.Comment, 
                                        J.IntNote, J.Resource, J.PayTime, J.FixExRateOld, J.InvPaidRateOld 
                                      from Journal J (NOLOCK) LEFT OUTER JOIN PayType pt ON pt.Market = j.Market AND pt.Code = j.PayType
					  where
					    J.PayDate Between @PayDate1 AND @PayDate2 AND J.CP = 'C' AND J.SendToAcc <> 1 " + (isMarketNotEmpty ? "and J.Market = @Market" : "");
                DataTable dt;
                List<WELTAZO.DataBaseParameter> list = new List<WELTAZO.DataBaseParameter>();
                list.Add(new WELTAZO.DataBaseParameter("@PayDate1", PayDate1));
                list.Add(new WELTAZO.DataBaseParameter("@PayDate2", PayDate2));
                if(isMarketNotEmpty) { list.Add(new WELTAZO.DataBaseParameter("@Market", Market)); }
                dt = DB.ExecuteDataTable(sqlString, list.ToArray());

                foreach (DataRow dr in dt.Rows)
                {
                    TTVJournalItem jitem = new TTVJournalItem();
                    // Each row is handed to DataRowToObject together with a fresh item. The query
                    // selects more columns than TTVJournalItem has fields.
                    DataRowToObject(dr, jitem);
                    item.Add(jitem);
                }
            }
            finally
            {
                // Closing in finally also runs when the query throws. With no catch block, that
                // exception still reaches the caller after the connection is closed.
                DB.CloseConnection();
            }
            return item;
        }

        [WebMethod]
        public string UpdSendJournal(string UserCode, string UserPass, string Records)
        {
            string result = "";
            if (CheckService(UserCode, UserPass) != "OK")
            {
                return "CheckUser";
            }

            List<long> recordIds = new List<long>();
            // A null Records value becomes an empty string, which splits into one empty part,
            // fails parsing and returns "NO". One bad part rejects the whole list before the
            // database is opened. For example, "12, 15" yields 12 and 15 after trimming.
            foreach (string part in (Records ?? "").Split(','))
            {
                long recordId;
                if (!long.TryParse(part.Trim(), out recordId))
                {
                    return "NO";
                }
                recordIds.Add(recordId);
            }

            string connStr = getConnString("GALVOTO");
            WELTAZO.DataBase DB = new WELTAZO.DataBase(connStr);
            DB.OpenConnection();
            DB.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                // Only parsed longs are joined into the IN list, so 12 and 15 give "in (12,15)".
                // Ids that match no row are not reported, and the result is still "OK".
                DB.ExecuteNoneQuery(" update Journal set SendToAcc = 1 where RecId in (" + string.Join(",", recordIds) + ")");
                result = "OK";
            }
            catch
            {
                result = "NO";
                DB.RollBackTransaction();
            }
            finally
            {
                DB.CommitTransaction();
                DB.CloseConnection();
            }
            return result;
        }

    }

    /// <summary>
    /// Holds the journal fields returned by GetJournal, one item per row. The fields are public so
    /// the web service serializer writes them out. RecType is a bool even though the query selects
    /// it like the other columns.
    /// </summary>
    [Serializable]
    public class TTVJournalItem
    {
        public int RecID;
		public string Market;
		public string Office;
		public int AccountType;
		public string Account;
		public DateTime PayDate;
		public string PayType;
		public decimal Amount;
		public string Cur;
		public decimal Allocated;
		public string InvoiceSerial;
		public int InvoiceNo;
		public DateTime InvoiceDate;
        public string UseInvRate;
        public string ReceiptSerial;
		public int ReceiptNo;
		public DateTime ReceiptDate;
		public string ReceiptPrt; 
		public decimal FixExRate;
        public string FixExCur;
        public string Status;
        public decimal PayAmount;
        public decimal Remain;
        public bool RecType; 
        public decimal InvPaidRate;
        public decimal InvPaidAmount;
        public int InstalNum;
        public string ClientName;
        public string ClientAddress;
        public string ClientZip;
        public string ClientCity; 
        public string ClientCountry;
        public string TaxOffice;
        public string Reference;
        public string Comment;
        public int Resource;
        public DateTime PayTime; 
    }
}
