/*
 * A flat serializable reservation row that contains every ReservationResult field in the same
 * order and adds more. The additions are a PassNr after Title, net prices and currencies for up to
 * three extra services, ExcPacketName, HotelTheme, and two more transfer groups prefixed D and R.
 */
using System;
namespace ObleDor
{
    [Serializable]
    public struct TTVReservationResult
    {
        public String Operator;
        public String ResNo;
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
        /// <summary>
        /// PassNr is the only field inserted among the customer fields; everything before it
        /// matches ReservationResult by name and type.
        /// </summary>
        public String PassNr;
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
        /// <summary>
        /// ExtService, ExtService2 and ExtService3 are each followed by a decimal net price and a
        /// currency string. Only the first also has a type, an ID, dates, a duration, a unit and
        /// passenger counts.
        /// </summary>
        public decimal ExtNetPrice;
        public String ExtNetCur;
        public String ExtService2;
        public decimal ExtNetPrice2;
        public String ExtNetCur2;
        public String ExtService3;
        public decimal ExtNetPrice3;
        public String ExtNetCur3;
        public String ExcPacketName;
        public String ConfStat;
        public String ServiceStat;
        public String ServiceConf;
        public String AuthorUser;
        public String AuthorMail;
        /// <summary>
        /// These prices are decimal, as in ReservationResult, so copying between the two types
        /// needs no numeric conversion.
        /// </summary>
        public decimal NetPrice;
        public String NetCur;
        public decimal SalePrice;
        public String SaleCur;
        public DateTime ServCrtDate;
        public String Agency;
        public String HoneyMoonRes;
        public String HotelTheme;
        /// <summary>
        /// The D and R groups repeat the plain TrfDt to PickupNote fields without TrfType and
        /// TrfDirection, so one row can hold two further transfers.
        /// </summary>
        public String DTrfDt;
        public String DTrfDep;
        public String DTrfDepName;
        public String DTrfAt;
        public String DTrfArr;
        public String DTrfArrName;
        /// <summary>
        /// DPickupTime and RPickupTime are DateTime values that read as DateTime.MinValue when
        /// unset, while the unset string fields around them stay null.
        /// </summary>
        public DateTime DPickupTime;
        public String DPickupNote;
        public String RTrfDt;
        public String RTrfDep;
        public String RTrfDepName;
        public String RTrfAt;
        public String RTrfArr;
        public String RTrfArrName;
        public DateTime RPickupTime;
        public String RPickupNote;
    }
}
