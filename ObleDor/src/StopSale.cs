/*
 * A stop-sale record for a hotel, operator, accommodation and room, each with a name, over a date
 * range, with a remark, ValidGuarantyContract and the supplier name.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct StopSale
    {
        public String Hotel;
        public String HotelName;
        public String Operator;
        public String OperatorName;
        public String Accom;
        public String AccomName;
        public String Room;
        public String RoomName;
        public DateTime BeginDate;
        public DateTime EndDate;
        public String Remark;
        public String ValidGuarantyContract;
        public String SupplierName;
    }
}
