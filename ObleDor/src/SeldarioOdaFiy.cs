/*
 * A room price row like RoomPrice, with shorter names such as Adult, ExtBed, SalePer, PerType and
 * BegDate, plus one extra value, WeekendPriceEBed.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct SeldarioOdaFiy
    {
        public String Accom;
        public String AccomName;
        public String Room;
        public String RoomName;
        public String Board;
        public String BoardName;
        public String Period;
        public DateTime BegDate;
        public DateTime EndDate;
        public String PerType;
        public Double Adult;
        public Double ExtBed;
        /// <summary>
        /// SalePer comes before BoardPrice here, whereas RoomPrice lists BoardPrice before
        /// SalePercent, so any mapping by position would swap the two.
        /// </summary>
        public Double SalePer;
        public Double BoardPrice;
        public Double WeekendPrice;
        public String PriceType;
        public String ChdRefAccom;
        public String ChdRefRoom;
        public Int32 ReviseNo;
        public DateTime ReviseDate;
        public Int32 Pax;
        public Int32 MinAdl;
        public Int32 MaxAdl;
        public Int32 MaxChd;
        public Int32 MaxPax;
        public Double WeekendPriceEBed;
    }
}
