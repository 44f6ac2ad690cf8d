/*
 * The type is named SPO, not Spo, and references must use that exact case. It is the Aksiyon field
 * set in the same order, with longer names where Aksiyon uses SellBegDate, ResBegDate, Price,
 * EBSellPer, EBSellPrice, SellPer and SellCur.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct SPO
    {
        public Int32 SpoNo;
        public String SpoType;
        public DateTime SellBeginDate;
        public DateTime SellEndDate;
        public String Accom;
        public String Room;
        public String Board;
        public DateTime ResBeginDate;
        public DateTime ResEndDate;
        public Int32 XStay;
        public Int32 YPay;
        public Double AdultPrice;
        public Double ExtBedPrice;
        public Double BoardPrice;
        public Int32 PriceOpt;
        public String Remark;
        public String PriceType;
        public String ChdRefAccom;
        public String ChdRefRoom;
        public Int32 DaySpoType;
        public Double EBPercent;
        public Double EBPrice;
        /// <summary>
        /// RecDate and the other DateTime fields read as DateTime.MinValue when left unset, since
        /// struct fields cannot be null.
        /// </summary>
        public DateTime RecDate;
        public String EarlyApp;
        public String SpoOpt;
        public String EBChdOpt;
        public Double SellPercent;
        public Double DaySpoRatio;
        public String SellCurrency;
        public Int32 Day1;
        public Int32 Day2;
        public String SpeCode1;
        public String ContSpo;
        public String EarlyAppType;
        public String LongStayType;
        public Int32 LongContDay;
    }
}
