/*
 * A facility entry for one hotel: the facility's number and name, numeric unit and display values,
 * the string fields Priced and YN, a note and the supplier name.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct HotelFacilityList
    {
        public String SeldarioHotel;
        public String SeldarioHotelName;
        public Int32 FacNo;
        public String FacName;
        public Int32 SeldarioUnit;
        public String Priced;
        public Int32 DispNo;
        public String YN;
        public String Note;
        public String SupplierName;
    }
}
