/*
 * Same field names and types as FlightCodeList, but a separate struct, so values must be copied
 * field by field between the two.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct FlightDateList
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
