/*
 * The Aksiyon field set, wrapped with Seldario-prefixed hotel, Turop, room, accommodation and
 * board codes and names. SupplierName and EBSellChdPRice are appended at the end.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct OtherSpoList
    {
        public String SeldarioHotel;
        public String SeldarioHotelName;
        public String SeldarioTurop;
        public String SeldarioTuropName;
        public String SeldarioRoom;
        public String SeldarioRoomName;
        public String SeldarioAccom;
        public String SeldarioAccomName;
        public String SeldarioBoard;
        public String SeldarioBoardName;
        /// <summary>
        /// From SpoNo on, the names match Aksiyon, so values copy across name for name. Aksiyon's
        /// Accom, Room and Board appear here as SeldarioAccom, SeldarioRoom and SeldarioBoard.
        /// </summary>
        public Int32 SpoNo;
        public String SpoType;
        public DateTime SellBegDate;
        public DateTime SellEndDate;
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
        public Int32 Day1;
        public Int32 Day2;
        public String SpeCode1;
        public String ContSpo;
        public String EarlyAppType;
        public String LongStayType;
        public Int32 LongContDay;
        public String SupplierName;
        /// <summary>
        /// No price field in Aksiyon, SPO or OtherSpo matches this one. Its capital R is part of
        /// the identifier, and C# name lookups are case-sensitive.
        /// </summary>
        public Double EBSellChdPRice; 
    }
}
