/*
 * A serializable record of supplier, hotel and operator codes with names, a season, sale and
 * reservation date ranges, currency, price settings, SpoNr, Day1, Day2 and a remark.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct SeldarioBaslik
    {
        public String SupplierName;
        public String Hotel;
        public String HotelName;
        public String Operator;
        public String OperatorName;
        public String Season;
        public DateTime BegDate;
        public DateTime EndDate;
        public String Currency;
        public Int32 PriceOpt;
        public DateTime ResBegDate;
        public DateTime ResEndDate;
        public Int32 SpoNr;
        public String PriceType;
        public Int32 Day1;
        public Int32 Day2;
        public String Remark;
        /// <summary>
        /// WeekendDays is a free string; this struct places no rule on its format.
        /// </summary>
        public String WeekendDays;
    }
}
