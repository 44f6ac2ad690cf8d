/*
 * Compared with StopSale, it has Turop fields where StopSale has Operator fields and adds Board,
 * BoardName, PubDate and AppType. GarChk stands in the place of ValidGuarantyContract.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct StopSaleList
    {
        public String Hotel;
        public String HotelName;
        public String Turop;
        public String TuropName;
        public String Accom;
        public String AccomName;
        public String Room;
        public String RoomName;
        public String Board;
        public String BoardName;
        public DateTime BegDate;
        public DateTime EndDate;
        public DateTime PubDate;
        public String Remark;
        public String GarChk;
        public String SupplierName;
        public String AppType;
    }
}
