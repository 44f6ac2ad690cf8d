/*
 * An int Day for an accommodation and room over a date range; Release has the same shape.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct Opsiyon
    {
        public string Accom;
        public string Room;
        public int Day;
        public DateTime BegDate;
        public DateTime EndDate;
    }
}
