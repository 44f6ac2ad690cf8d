/*
 * One price row for an accommodation, room and board over a period. It holds adult, extra bed,
 * board and weekend prices, a sale percent, child reference codes, revision data and occupancy
 * limits.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct RoomPrice
    {
        public String Accom;
        public String AccomName;
        public String Room;
        public String RoomName;
        public String Board;
        public String BoardName;
        public String Period;
        public DateTime BeginDate;
        public DateTime EndDate;
        public String PeriodType;
        public Double AdultPrice;
        public Double ExtBedPrice;
        public Double BoardPrice;
        public Double WeekendPrice;
        public Double SalePercent;
        public String PriceType;
        public String ChdRefAccom;
        public String ChdRefRoom;
        public Int32 ReviseNo;
        public DateTime ReviseDate;
        /// <summary>
        /// These limits are plain ints with no checks, so nothing in this struct keeps MinAdl at or
        /// below MaxAdl.
        /// </summary>
        public Int32 Pax;
        public Int32 MinAdl;
        public Int32 MaxAdl;
        public Int32 MaxChd;
        public Int32 MaxPax;
    }
}
