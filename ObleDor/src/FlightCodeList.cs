/*
 * One flight as a flat record: number, airline, fly date, and departure and arrival city, airport
 * and time; FlightDateList has identical fields.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct FlightCodeList
    {
        public String FlightNo;
        public String AirLine;
        public DateTime FlyDate;
        public String DepCity;
        public String DepAirPort;
        public DateTime DepTime;
        public String ArrCity;
        public String ArrAirPort;
        public DateTime ArrTime;
    }
}
