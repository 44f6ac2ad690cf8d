/*
 * A serializable price row with an Adult value, accommodation, room and board codes, and a period
 * with dates. It holds up to four child slots, each with an age pair, a percent and a price.
 */
using System;
using System.Web;
using System.ServiceModel;
namespace ObleDor
{
    [Serializable]
    public struct ChildPrice
    {
        public string Period;
        public DateTime BeginDate;
        public DateTime EndDate;
        public string PeriodType;
        public int Adult;
        public string Accom;
        public string Room;
        public string Board;
        public int ReviseNo;
        public DateTime ReviseDate;
        /// <summary>
        /// The Chd1 to Chd4 groups repeat one shape. SeldarioCocFiy holds the same slots under C1
        /// to C4 names and adds a weekend price to each.
        /// </summary>
        public int Chd1Age1;
        public int Chd1Age2;
        public int Chd1Percent;
        public double Chd1Price;
        public int Chd2Age1;
        public int Chd2Age2;
        public int Chd2Percent;
        public double Chd2Price;
        public int Chd3Age1;
        public int Chd3Age2;
        public int Chd3Percent;
        public double Chd3Price;
        public int Chd4Age1;
        public int Chd4Age2;
        public int Chd4Percent;
        public double Chd4Price;
    }
}
