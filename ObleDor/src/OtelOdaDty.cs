/*
 * Hotel, room and accommodation codes with three int counts, Adl, Chd and Inf. Because this is a
 * struct, the counts start at zero when unset.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
namespace ObleDor
{
    [Serializable]
    public struct OtelOdaDty
    {
        public string Hotel;        
        public string Room;        
        public string Accom;        
        public int Adl;        
        public int Chd;        
        public int Inf;
    }
}
