/*
 * A flat serializable record of hotel and operator codes with their names, a season, two date
 * ranges, a currency, price settings, Day1, Day2 and a remark.
 */
using System;
using System.Web;
using System.ServiceModel;
namespace ObleDor
{
    /// <summary>
    /// Contract header; SeldarioBaslik carries the same fields plus WeekendDays.
    /// </summary>
    [Serializable]
    public struct Header
    {
        public String SupplierName;
        public String Hotel;
        public String HotelName;
        public String Operator;
        public String OperatorName;
        public String Season;
        /// <summary>
        /// These four dates are named BegDate, EndDate, ResBegDate and ResEndDate in
        /// SeldarioBaslik, so mapping between the types cannot rely on matching names.
        /// </summary>
        public DateTime BeginDate;
        public DateTime EndDate;
        public String Currency;
        public Int32 PriceOpt;
        public DateTime ResBeginDate;
        public DateTime ResEndDate;
        public Int32 SpoNr;
        public String PriceType;
        public Int32 Day1;
        public Int32 Day2;
        public String Remark;
    }
}
