/*
 * A plain, behaviour-free record: a SpoNo and SpoType, sale and reservation date ranges,
 * accommodation, room and board codes, XStay and YPay counts, prices, and a set of option strings.
 * SPO holds the same fields in the same order under partly longer names.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
namespace ObleDor
{
    /// <summary>
    /// As a serializable struct it can never be null; unset DateTime fields read as
    /// DateTime.MinValue, numbers as zero, and strings as null.
    /// </summary>
    [Serializable]
    public struct Aksiyon
    {
        public Int32 SpoNo;
        public String SpoType;
        public DateTime SellBegDate;
        public DateTime SellEndDate;
        public String Accom;
        public String Room;
        public String Board;
        public DateTime ResBegDate;
        public DateTime ResEndDate;
        public Int32 XStay;
        public Int32 YPay;
        public Double Price;
        public Double ExtBedPrice;
        public Double BoardPrice;
        public Int32 PriceOpt;
        public String Remark;
        public String PriceType;
        public String ChdRefAccom;
        public String ChdRefRoom;
        public Int32 DaySpoType;
        public Double EBSellPer;
        public Double EBSellPrice;
        public DateTime RecDate;
        public String EarlyApp;
        public String SpoOpt;
        public String EBChdOpt;
        public Double SellPer;
        public Double DaySpoRatio;
        public String SellCur;
        public int Day1;
        public int Day2;
        public String SpeCode1;
        public String ContSpo;
        public String EarlyAppType;
        public String LongStayType;
        public Int32 LongContDay;
    }
}
