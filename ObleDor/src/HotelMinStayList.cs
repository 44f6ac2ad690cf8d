/*
 * A MinStay value for one hotel, room and board combination over a begin and end date range, with
 * each code stored next to its name.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct HotelMinStayList
    {
        public String SeldarioHotel;
        public String SeldarioHotelName;
        public String SeldarioRoom;
        public String SeldarioRoomName;
        public String SeldarioBoard;
        public String SeldarioBoardName;
        public DateTime BegDate;
        public DateTime EndDate;
        public Int32 MinStay;
    }
}
