/*
 * Same fields as Opsiyon, with BeginDate in place of BegDate, so values move between the two types
 * only by a field-by-field copy.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
namespace ObleDor
{
    [Serializable]
    public struct Release
    {
        public string Accom;        
        public string Room;        
        public int Day;        
        public DateTime BeginDate;        
        public DateTime EndDate;
    }
}
