/*
 * A flat serializable record that puts hotel, operator, room, accommodation and board codes, each
 * with a name, in front of the SPO field set, then appends SupplierName.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct OtherSpo
    {
        public String Hotel;
        public String HotelName;
        public String Operator;
        public String OperatorName;
        public String Room;
        public String RoomName;
        public String Accom;
        public String AccomName;
        public String Board;
        public String BoardName;
        /// <summary>
        /// From SpoNo on, the fields follow SPO in order and name, with two exceptions. SPO's
        /// Accom, Room and Board sit in the group above, and SPO's SpeCode1 is called SpecialCode1
        /// here.
        /// </summary>
        public Int32 SpoNo;
        public String SpoType;
        /// <summary>
        /// All four dates read as DateTime.MinValue when unset, since struct fields cannot be null.
        /// </summary>
        public DateTime SellBeginDate;
        public DateTime SellEndDate;
        public DateTime ResBeginDate;
        public DateTime ResEndDate;
        public Int32 XStay;
        public Int32 YPay;
        /// <summary>
        /// Prices here are Double, whereas ReservationResult keeps its prices as decimal.
        /// </summary>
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
        public DateTime RecDate;
        public String EarlyApp;
        public String SpoOpt;
        public String EBChdOpt;
        public Double SellPercent;
        public Double DaySpoRatio;
        public String SellCurrency;
        public Int32 Day1;
        public Int32 Day2;
        public String SpecialCode1;
        public String ContSpo;
        public String EarlyAppType;
        public String LongStayType;
        public Int32 LongContDay;
        public String SupplierName;   //Tedarikçi Kullanıcı Adı
    }
}
