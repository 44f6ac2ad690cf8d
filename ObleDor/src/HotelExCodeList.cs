/*
 * Maps one Seldario hotel code to a Tv hotel code and its name.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct HotelExCodeList
    {
        public String SeldarioHotel;
        public String TvHotel;
        public String TvHotelName;
    }
}
