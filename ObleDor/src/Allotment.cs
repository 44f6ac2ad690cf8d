/*
 * A serializable count for one accommodation and room pair, with reference codes and a period
 * label; Kontenjan has the same shape.
 */
using System;
using System.Web;
using System.ServiceModel;
namespace ObleDor
{
    [Serializable]
    public struct Allotment
    {
        public string Accom;
        public string Room;
        public string AccomRef;
        public string RoomRef;
        public string Period;
        public int AllotmentCount;
    }
}
