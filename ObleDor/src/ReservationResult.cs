/*
 * A single flat serializable row that combines reservation-level values, one customer's details
 * and one service with its transfer, room and flight fields. It also holds an extra service,
 * confirmation and author fields, and net and sale prices with their currencies.
 * TTVReservationResult contains every one of these fields in the same order and inserts more.
 */
using System;
using System.Web;
using System.ServiceModel;
namespace ObleDor
{
    [Serializable]
    public struct ReservationResult
    {
        public String Operator;
        public String ResNo;
        /// <summary>
        /// These dates are non-nullable DateTime values, so a missing date shows as
        /// DateTime.MinValue and any test for absence must compare against that.
        /// </summary>
        public DateTime BegDate;
        public DateTime EndDate;
        public DateTime OptDate;
        public DateTime ResDate;
        public String ResNote;
        public String Code1;
        public String Code2;
        public String Code3;
        public String Code4;
        public String ResStat;
        public String DepCity;
        public String ArrCity;
        public Int32 CustNo;
        public String SurName;
        public String Name;
        public DateTime BirtDay;
        public Int32 Age;
        public Int32 TitleCode;
        public String Title;
        public String Nation;
        public String ServiceType;
        public String Service;
        public Int32 ServiceID;
        public String DepLocation;
        public String ArrLocation;
        public String ServiceName;
        public String DepAirPort;
        public String ArrAirPort;
        public String TrfType;
        public String TrfDirection;
        /// <summary>
        /// In the transfer group only PickupTime is a DateTime; TrfDt, TrfAt and the location
        /// fields are plain strings that nothing here parses or validates.
        /// </summary>
        public String TrfDt;
        public String TrfDep;
        public String TrfDepName;
        public String TrfAt;
        public String TrfArr;
        public String TrfArrName;
        public DateTime PickupTime;
        public String PickupNote;
        public String SupNote;
        public Int32 UnitCnt;
        public Int32 Adult;
        public Int32 Child;
        public DateTime ServBegDate;
        public DateTime ServEndDate;
        public Int32 Night;
        public String Room;
        public String Accom;
        public String Board;
        public String AllotType;
        public String DailyHotelAllot;
        public String FlightClass;
        public String ExtServiceType;
        public String ExtService;
        public Int32 ExtServiceID;
        public DateTime ExtBegDate;
        public DateTime ExtEndDate;
        public Int32 ExtDuration;
        public Int32 ExtUnit;
        public Int32 ExtAdult;
        public Int32 ExtChild;
        public String ExtSupNote;
        public String ConfStat;
        public String ServiceStat;
        public String ServiceConf;
        public String AuthorUser;
        public String AuthorMail;
        /// <summary>
        /// NetPrice and SalePrice are decimal, unlike the Double prices of the contract structs, so
        /// they hold exact base-10 amounts. Each is paired with its own currency string, and
        /// nothing here converts between the two currencies.
        /// </summary>
        public decimal NetPrice;
        public String NetCur;
        public decimal SalePrice;
        public String SaleCur;
        public DateTime ServCrtDate;
        public String Agency;
        public String HoneyMoonRes;
    }
}
