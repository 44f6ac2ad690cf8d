using System;
namespace ObleDor
{
    /// <summary>
    /// Room-level facility row; it matches HotelFacilityList plus the room fields.
    /// </summary>
    [Serializable]
    public struct HotelRoomFacilityList
    {
        public String SeldarioHotel;
        public String SeldarioHotelName;
        public Int32 FacNo;
        public String FacName;
        public String SeldarioRoom;
        public String SeldarioRoomName;
        /// <summary>
        /// SeldarioUnit is an int whose meaning is not shown here.
        /// </summary>
        public Int32 SeldarioUnit;
        public String Priced;
        public Int32 DispNo;
        public String YN;
        public String Note;
        public String SupplierName;
    }
}
