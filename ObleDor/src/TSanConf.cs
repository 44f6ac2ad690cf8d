/*
 * A serializable record with Turop and Voucher strings, int Sira, RecID, TvID and ProgID values,
 * an operation date, a status date, and old and new values stored as strings.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.Web.Services;
using System.Web.Configuration;
namespace ObleDor
{
    [Serializable]
    public struct TSanConf
    {
        public String Turop;
        public String Voucher;
        public int Sira;        
        /// <summary>
        /// TSanConfResult carries an int RecID of the same name.
        /// </summary>
        public int RecID;
        public int TvID;        
        public DateTime OprDate;
        public String OldVal;
        public String NewVal;
        public DateTime StatDate;
        public int ProgID;
    }
}
