/*
 * Same shape as Allotment, field for field, except that the count is named Allot instead of
 * AllotmentCount.
 */
using System;
using System.Web;
using System.ServiceModel;
namespace ObleDor
{
    [Serializable]
    public struct Kontenjan
    {
        public string Accom;        
        public string Room;        
        public string AccomRef;        
        public string RoomRef;
        public string Period;       
        public int Allot;
    }
}
