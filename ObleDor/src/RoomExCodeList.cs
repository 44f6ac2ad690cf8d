/*
 * Maps a Seldario accommodation and room code pair to a Tv accommodation and room pair, along with
 * the Tv names.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct RoomExCodeList
    {
        public String SeldarioAccom;
        public String SeldarioRoom;        
        public String TvAccom;
        public String TvRoom;
        public String TvAccomName;        
        public String TvRoomName;
    }
}
