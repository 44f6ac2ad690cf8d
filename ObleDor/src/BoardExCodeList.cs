/*
 * Maps one Seldario board code to a Tv board code and that code's name.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct BoardExCodeList
    {
        public String SeldarioBoard;
        public String TvBoard;
        public String TvBoardName;
    }
}
