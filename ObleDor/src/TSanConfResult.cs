/*
 * Pairs an int RecID, with the same name and type as in TSanConf, with a ResultMsg string.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct TSanConfResult
    {
        public int RecID;
        public String ResultMsg;
    }
}
