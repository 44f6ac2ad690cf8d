/*
 * A child price row for a period, with an Adl value and accommodation, room and board codes. Its
 * four child slots each hold an age pair, a percent, a price and a weekend price.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct SeldarioCocFiy
    {
        public String Period;
        public DateTime BegDate;
        public DateTime EndDate;
        public String PerType;
        public Int32 Adl;
        public String Accom;
        public String Room;
        public String Board;
        public Int32 ReviseNo;
        public DateTime ReviseDate;
        /// <summary>
        /// C1 to C4 repeat one shape. ChildPrice has the same slots under Chd1 to Chd4 names but no
        /// weekend prices, so copying into it drops those four values.
        /// </summary>
        public Int32 C1Age1;
        public Int32 C1Age2;
        public Int32 C1Per;
        public Double C1Price;
        public Double C1WeekendPrice;
        public Int32 C2Age1;
        public Int32 C2Age2;
        public Int32 C2Per;
        public Double C2Price;
        public Double C2WeekendPrice;
        public Int32 C3Age1;
        public Int32 C3Age2;
        public Int32 C3Per;
        public Double C3Price;
        public Double C3WeekendPrice;
        public Int32 C4Age1;
        public Int32 C4Age2;
        public Int32 C4Per;
        public Double C4Price;
        public Double C4WeekendPrice;
    }
}
