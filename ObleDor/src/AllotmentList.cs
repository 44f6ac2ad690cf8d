/*
 * A flat serializable row that pairs each Seldario code with a Name field for hotel, Turop, room,
 * accommodation and the room and accommodation references. It then adds SeasonNr, a Period with
 * its begin and end dates, AllotCount, SupplierName and ContType.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct AllotmentList
    {
        public String SeldarioHotel;
        public String SeldarioHotelName;
        public String SeldarioTurop;
        public String SeldarioTuropName;
        public String SeasonNr;
        public String SeldarioRoom;
        public String SeldarioRoomName;
        public String SeldarioAccom;
        public String SeldarioAccomName;
        public String SeldarioRoomRef;
        public String SeldarioRoomRefName;
        public String SeldarioAccomRef;
        public String SeldarioAccomRefName;
        public String Period;
        /// <summary>
        /// PerBegDate and PerEndDate read as DateTime.MinValue when a row leaves them unset.
        /// </summary>
        public DateTime PerBegDate;
        public DateTime PerEndDate;
        public Int32 AllotCount;
        public String SupplierName;
        public String ContType;
    }
}
