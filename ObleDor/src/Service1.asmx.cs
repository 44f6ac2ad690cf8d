/*
 * Returns the reservations for a set of suppliers as one flat list, with one entry per reservation
 * service and linked customer. The web method checks the caller with CheckService and turns the
 * comma-separated supplier codes into a quoted SQL IN list. It then reads a CustomRegID from
 * ParamSystem, and that value selects different day windows, filters and Operator formats. A first
 * SQL batch fills the temp table #ResList with at most 100 reservation numbers. A second SELECT,
 * built from the shared SelectSql text, reads full detail rows only for those numbers, and each
 * row is copied into a TTVReservationResult. The second query reads #ResList, which the first
 * batch creates, so both must run in the same database session opened on MyDB.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
using WELTAZO;

namespace ObleDor
{
    public partial class Service1 : System.Web.Services.WebService
    {	
        /// <summary>
        /// Supplier is a comma-separated list of supplier codes. UserCode and UserPass go only to
        /// CheckService. WebResNo is an optional comma-separated list of reservation numbers.
        /// resDateOpt 1 selects reservations beginning before resBegDateStr, and any other value
        /// selects those beginning on or after it. SplitToOperator 1 adds the agency to the
        /// Operator field. The result is empty when the credentials are rejected, and null when any
        /// supplier code is longer than 10 characters.
        /// </summary>
        [WebMethod]
        public List<TTVReservationResult> GetRezAl(string Supplier, string UserCode, string UserPass, string WebResNo, int resDateOpt, string resBegDateStr, int SplitToOperator)
        {
            
            // Holds the rows of the second query, one per service and customer pair, after the
            // joins and the optional union.
            System.Data.DataTable dtReservations;
            // The list is returned as is, so it stays empty when authentication fails or nothing
            // matches.
            List<TTVReservationResult> ListReturn = new List<TTVReservationResult>();
            TTVReservationResult tTVReservationResult = new TTVReservationResult();

            // Any answer other than the exact string "OK" stops the method before a database
            // connection is opened, and the caller gets an empty list rather than null.
            if (CheckService(UserCode, UserPass) != "OK" )
            {
                return ListReturn;
            }

            // Codes are split on commas without trimming, so "S1, S2" keeps the leading space in "
            // S1"... in the second code, " S2", and that code is compared with the space.
            string[] supplierCodes = Supplier.Split(',');
            string supplierList = "";
            foreach (string supplierCode in supplierCodes)
            {
                // The length check runs on each code before any database work. One code longer
                // than 10 characters makes the whole call return null, even when the other codes
                // are valid.
                if (supplierCode.Length > 10)
                {
                    return null;
                }
                // A comma is added only between items, so the list has no leading or trailing
                // comma.
                if (supplierList != "") supplierList += ",";
                // Doubling each single quote keeps every code inside its own SQL string literal.
                // For example, S1,O'K becomes 'S1','O''K'. The list is pasted into both queries
                // wherever a supplier IN (...) filter appears.
                supplierList += "'" + supplierCode.Replace("'", "''") + "'";
            }

            // Sets how many days after a reservation's EndDate it can still be returned. It is
            // kept as a string because it is concatenated straight into DATEADD in the first
            // batch.
            string sendDayCount = "30";

            // The connection string comes from getConnString under the key "GALVOTO". Every query
            // in this method runs on this one DataBase object.
            string connStrGALVOTO = getConnString("GALVOTO");
            
            DataBase MyDB = new DataBase(connStrGALVOTO);
            MyDB.OpenConnection();

            // Takes the first column of the first ParamSystem row whose Market is null or empty.
            // If no such row exists, Rows[0] throws, and the method fails before any reservation
            // query runs.
            string Sql1 = " Select CustomRegID from ParamSystem (NOLOCK) where IsNull(Market,'') = '' ";
            DataTable dtP = MyDB.ExecuteDataTable(Sql1);
            // This value drives every branch below. It is also embedded as a SQL literal, so some
            // of its branches are decided inside the query text instead of in C#.
            string CustomRegID = dtP.Rows[0][0].ToString();

            // For these three IDs, a reservation qualifies only until its EndDate itself. For
            // example, with an EndDate of the 10th, the default window lasts until the 10th of the
            // next month (30 days), but here it ends on the 10th.
            if (CustomRegID == "0970801" || CustomRegID == "1210601" || CustomRegID == "1324401")
            {
                sendDayCount = "0";
            }

            // For these IDs, the caller's SplitToOperator argument is overridden, so the agency is
            // always appended to Operator in the mapping loop.
            if (CustomRegID == "0302501" || CustomRegID == "0525501"  || CustomRegID == "1433301" || CustomRegID == "0301302" || CustomRegID == "0305201" ||
                CustomRegID == "0521301" || CustomRegID == "0528101")
            {
                SplitToOperator = 1;
            }

            // Drops any #ResList left in the session so that SELECT INTO can create it again
            // without error. SET NOCOUNT ON suppresses row-count messages for the batch.
            string Sql = " if OBJECT_ID('TempDB.dbo.#ResList') is not null Drop Table dbo.#ResList ";
            Sql += " Set NOCOUNT ON ";
            // DISTINCT collapses the extra rows made by joining every service of a reservation.
            // TOP 100 together with the ORDER BY ResNo desc added at the end of each branch keeps
            // the 100 highest reservation numbers.
            Sql += " Select Distinct Top 100 R.ResNo ";
            Sql += " Into #ResList ";
            Sql += " From ResMain R (NOLOCK) ";
            Sql += " JOIN ResService S (NOLOCK) on S.ResNo = R.ResNo ";
            Sql += " JOIN Supplier Sup (nolock) on Sup.Code = S.Supplier ";
            Sql += " Where  ";
            // The reservation must have at least one service whose SendSupplier is null or 'W' and
            // whose dbo.IsEmpty(HandlingSupplier, Code) value is in the supplier list. That
            // service must be a HOTEL, TRANSFER or EXCURSION, or, only for IDs 0525501 and
            // 1433301, a RENTING service or a service whose code has TYPE 'U' in [Service].
            Sql += " exists(Select ResNo From ResService SS (NOLOCK) " +
                      "               JOIN Supplier SSup (nolock) on SSup.Code = SS.Supplier ";
            // The CustomRegID literal is compared with the two IDs inside SQL, so for every other
            // ID the RENTING and TYPE 'U' branches are always false.
            Sql += "    where SS.ResNo = R.ResNo and " +
                      "              ( (ServiceType IN ('HOTEL','TRANSFER','EXCURSION')) OR " +
                      "                ( (ServiceType IN ('RENTING') ) AND ('" + CustomRegID + "' IN ('0525501','1433301')) ) OR " +
                      "                ( ServiceType IN (SELECT Code FROM [Service] s WHERE  [TYPE] = 'U' AND '" + CustomRegID + "' IN ('0525501','1433301') ) ) ) and " +
                      "                isnull(SS.SendSupplier,'W') = 'W' and " +
                      "                ( dbo.IsEmpty(SSup.HandlingSupplier, SSup.Code) in (" + supplierList + ") ) ) ";

            // A null SendInComing counts as 'W', so only reservations explicitly marked 'N' are
            // left out.
            Sql += " and IsNull(R.SendInComing,'W') <> 'N' ";
            // Skips any reservation for which a global temp table named ##ER_ plus its ResNo
            // exists. For example, ResNo R100 is checked against TempDB.dbo.##ER_R100.
            Sql += " and OBJECT_ID('TempDB.dbo.##ER_'+R.ResNo) is Null ";
            // The reservation must have been created more than 31 seconds before the query runs,
            // and it must still be within sendDayCount days after its EndDate.
            Sql += " and GetDate()>DATEADD(SECOND, 31, R.RecCrtDate) ";
            Sql += " and GetDate()<=DATEADD(day, " + sendDayCount + ", R.EndDate)  ";
            // Only complete reservations count, and status 9 is excluded throughout.
            Sql += " and R.Complete = 1 ";
            Sql += " and R.ResStat <> 9 ";
            // This test is applied to each joined service row. Services other than FLIGHT and
            // TRANSPORT must belong to a listed supplier. The final CASE looks at the SendOptDate
            // of a matching Supplier row: when it is null or 0, there is no extra condition;
            // otherwise the reservation must have no OptDate.
            Sql += " and ((( dbo.IsEmpty(Sup.HandlingSupplier, Sup.Code) in (" + supplierList + ") ) " +
                       " and (not S.ServiceType in ('FLIGHT','TRANSPORT')))" +
                       "  or (S.ServiceType in ('FLIGHT','TRANSPORT') and " +
                       "  exists(Select * from ResService (NOLOCK) " +
                       "  where ResNo = S.ResNo and dbo.IsEmpty(Sup.HandlingSupplier, Sup.Code) in (" + supplierList + ") and " +
                       "  S.ServiceType not in ('VISA','INSURANCE'))))" +
                       "  and " +
                       " 0 = case when IsNull((Select Top 1 SendOptDate From Supplier (NOLOCK) Where dbo.IsEmpty(HandlingSupplier, Code) in (" + supplierList + ")),0) = 0 then 0 " +
                       "               else case when IsNull(R.OptDate,0) = 0 then 0 else 1 end " +
                       "          end ";

            // A blank or whitespace-only date falls back to "01/01/2012". A null resBegDateStr
            // makes Trim throw.
            if (String.IsNullOrEmpty(resBegDateStr.Trim()))
            {
                resBegDateStr = "01/01/2012";
            }
            // Dots are turned into slashes, and the parts are read as day/month/year and reordered
            // to month/day/year for the SQL literal. For example, "25.12.2013" becomes
            // "12/25/2013". Input with fewer than three parts makes the indexing throw.
            string[] resBegDates = resBegDateStr.Replace(".", "/").Split('/');
            string resBegDateResult = (resBegDates[1] + "/" + resBegDates[0] + "/" + resBegDates[2]).Replace("'", "''");

            // Only the value 1 selects the strict "before" comparison. Every other resDateOpt,
            // including 0 and negative values, selects "on or after".
            if (resDateOpt == 1)
            {
                Sql += " and R.BegDate < '" + resBegDateResult + "' ";

            }
            else
            {
                Sql += " and R.BegDate >=  '" + resBegDateResult + "' ";
            }

            // Each CustomRegID branch adds its own filters and then the ORDER BY ResNo desc and
            // SET NOCOUNT OFF that close the batch. Any new branch must end the same way, or TOP
            // 100 keeps an arbitrary set of reservations.
            if (CustomRegID == "0855101")
            {
                // For 0855101, a reservation must be new or cancelled, or modified and not yet
                // marked with a SendInComingDate. It must have no unconfirmed open FLIGHT or VISA
                // service, an allowed SaleResource, and a ResDate after a fixed date. It must also
                // have no unconfirmed HOTEL service on a SaleResource 1 reservation that has an
                // OptDate.
                Sql += " and (R.ResStat in (0,2,3) or (R.ResStat = 1 and R.SendInComingDate is null) ) " +
                " and (Select Count(*) from ResService SS (NOLOCK) where SS.ResNo = S.ResNo and SS.ServiceType in ('FLIGHT', 'VISA') and SS.StatSer in (0,1) and SS.StatConf <>1) = 0 " +
                " and (R.SaleResource in (0,1 ,2,3,5,7 ) or (R.SaleResource = 4 and StatSer in (0,1) and IsNull(R.OptDate,0) = 0)) and R.ResDate > '08/19/2013' " +                
								" and (Select " +
								" Count(*) " +
								" from" +
								" ResMain RM (NOLOCK) " +
								" join" +
								" ResService SS (NOLOCK) on SS.ResNo = RM.ResNo" +
								" where " +
								" SS.ResNo = S.ResNo and" +
								" RM.SaleResource = 1 and " +
								" RM.OptDate is not null and " +
								" SS.ServiceType = 'HOTEL' and " +
								" SS.StatConf = 0 ) = 0 ";
                // This branch appends the closing clauses separately. Other branches append them
                // in the same statement as their filters.
                Sql += " Order by R.ResNo desc Set NOCOUNT OFF ";
            }
            else if (CustomRegID == "1324401")
            {
                // For 1324401, only status 0 or 1 passes. The second condition further drops
                // reservations with a status above 1 and no SendInComingDate.
                Sql += " and (R.ResStat = 0 or (R.ResStat = 1 /*and R.SendInComingDate is null*/) ) " +
                       " and not (R.ResStat > 1 and R.SendInComingDate is null) " +
                        " Order by R.ResNo desc Set NOCOUNT OFF ";
            }
            else if (CustomRegID == "1550601")
            {
                // For 1550601, a reservation passes with status 0 or 1, or with any status once a
                // SendInComingDate is set.
                Sql += " and (R.ResStat in (0,1) OR R.SendInComingDate is not null)  Order by R.ResNo desc Set NOCOUNT OFF ";
            }
            else if (CustomRegID == "0969801")
            {
                // For 0969801, a reservation is excluded while any of its FLIGHT or VISA services
                // is new or modified and not confirmed.
                Sql += " and (Select Count(*) from ResService SS (NOLOCK) where SS.ResNo = S.ResNo and SS.ServiceType in ('FLIGHT', 'VISA') and SS.StatSer in (0,1) and SS.StatConf <>1) = 0 " +
                " Order by R.ResNo desc Set NOCOUNT OFF ";
            }
            else
            {
                // All other IDs get only the common filters.
                Sql += " Order by R.ResNo desc Set NOCOUNT OFF  ";
            }
            
            // Runs the batch only for its side effect of filling #ResList. The detail query below
            // depends on that table existing in this session.
            MyDB.ExecuteNoneQuery(Sql);


            // The column list is shared by the main query and the optional union, and it ends at
            // "From ResMain R" so each use can append its own joins. Numeric status codes become
            // text: ResStat 0 becomes 'New', 1 'Modified', 2 or 3 'Cancel', and any other value
            // 'New'. When a transfer has no TrfDt and a hotel TH was found, it is reported with
            // code 1, the hotel code and the hotel name. The literal is closed and reopened so
            // that CustomRegID can be concatenated into ExcPacketName.
            string SelectSql = @" Select 
                        TelretroTurop = (Select Name from Location with (NOLOCK) Where RecID = R.DepCity) + '_'+ R.Operator, 
                        R.PLOperator, R.Office, R.ResNo, R.BegDate, R.EndDate, R.OptDate, R.ResDate, R.ResNote, R.Agency, R.HoneyMoonRes,
                        AuthorUser = U.Name, AuthorMail = U.Email, 
                        R.Code1, R.Code2, R.Code3, R.Code4, 
                        ResStat = case 
                                   when R.ResStat = 0 then 'New' 
                                   when R.ResStat = 1 then 'Modified' 
                                   when R.ResStat in (2,3) then 'Cancel' 
                                   else 'New' end, 
                        ConfStat = case 
                                    when R.ConfStat = 0 then 'Request' 
                                    when R.ConfStat = 1 then 'OK' 
                                    when R.ConfStat = 2 then 'Not Confirm' 
                                    when R.ConfStat = 3 then 'No Show' 
                                   else 'Request' end, 
                       DepCity = (Select Name From Location (NOLOCK) where RecID = R.DepCity), 
                       ArrCity = (Select Name From Location (NOLOCK) where RecID = R.ArrCity), 
                       C.CustNo, C.SurName, C.Name, C.BirtDay, C.Age, C.Title TitleCode, 
                       Title = (select Code From Title (NOLOCK) where TitleNo = C.Title), PassNr=C.PassSerie+' '+C.PassNo,
                       Nation = ISNULL((Select Code From Location (NOLOCK) where RecID = C.Nation),(Select Code2 From Nationality (NOLOCK) where Code3 = C.Nationality)), 
                       S.ServiceType, S.Service, S.RecID ServiceID, 
                       DepLocation = (Select Name From Location (NOLOCK) where RecID = S.DepLocation), 
                       ArrLocation = (Select Name From Location (NOLOCK) where RecID = S.ArrLocation), 
                       ServiceName = Case 
                                      when S.ServiceType = 'FLIGHT' then S.Service 
                                      when S.ServiceType = 'HOTEL' then H.Name 
                                      when S.ServiceType = 'TRANSFER' then T.Name  
                                      when S.ServiceType = 'EXCURSION' then (Select Name from Excursion (NOLOCK) where Code = S.Service) 
                                      When S.ServiceType = 'HANDFEE' Then (Select Name From HandFee (NOLOCK) where Code = S.Service) 
                                      When S.ServiceType = 'RENTING' Then (Select Name From Renting (NOLOCK) where Code = S.Service)                                      
                                      Else (SELECT NAME FROM   AdService(NOLOCK)  WHERE  Service = s.ServiceType AND Code = S.Service)
                                  end, 
                       DepAirPort = FD.DepAirPort, 
                       ArrAirPort = FD.ArrAirPort, 
                       TrfType = T.TrfType, 
                       TrfDirection = T.Direction, 
                               
                       TrfDt = Case 
                                   when S.ServiceType = 'TRANSFER' then 
                                        case 
                                          when S.TrfDt is Null and TH.Service is not null AND T.Direction='B' then
                                            1/*HOTEL*/
                                          else
                                            S.TrfDt
                                        end
                                   else
                                      NULL
                                end,
                       TrfDep = case when S.ServiceType = 'TRANSFER' and TH.Service is NOT NULL AND T.Direction='B' then TH.Code 
                                else
                                  case 
                                   when S.TrfDt = 0 then DepF.Code
                                   when S.TrfDt = 1 then DepH.Code
                                   when S.TrfDt = 2 then DepL.Name
                                  else S.TrfDep end
                                end, 
                       TrfDepName = case when S.ServiceType = 'TRANSFER' and TH.Service is NOT NULL AND T.Direction='B' then TH.Name 
                                    else 
                                      case 
                                       when S.TrfDt = 0 then DepF.Code+' '+'('+DepF.DepAir+'-'+DepF.ArrAir+')'
                                       when S.TrfDt = 1 then DepH.Name
                                       when S.TrfDt = 2 then DepL.Name
                                      else S.TrfDep end
                                    end,
                                                        
                       TrfAt = CASE 
                                   WHEN S.ServiceType = 'TRANSFER' THEN 
                                                           CASE WHEN S.TrfAt IS NULL AND TH.Service IS NOT NULL AND T.Direction='F'
                                                                THEN 
                                                                   1/*HOTEL*/
                                                               ELSE S.TrfAt
                                                         END
                    ELSE NULL
               END,
                     TrfArr = CASE 
                     WHEN S.ServiceType = 'TRANSFER' AND TH.Service IS NOT NULL AND T.Direction='F' THEN 
                          TH.Code
                     ELSE CASE 
                               WHEN S.TrfAt = 0 THEN ArrF.Code
                               WHEN S.TrfAt = 1 THEN ArrH.Code
                               WHEN S.TrfAt = 2 THEN ArrL.Name
                               ELSE S.TrfArr
                          END
                END,
       TrfArrName = CASE 
                         WHEN S.ServiceType = 'TRANSFER' AND TH.Service IS NOT NULL AND T.Direction='F' THEN TH.Name
                         ELSE CASE 
                                   WHEN S.TrfAt = 0 THEN ArrF.Code + ' ' + '(' + 
                                        ArrF.DepAir + '-' + ArrF.ArrAir + ')'
                                   WHEN S.TrfAt = 1 THEN ArrH.Name
                                   WHEN S.TrfAt = 2 THEN ArrL.Name
                                   ELSE S.TrfArr
                              END
                    END,

                      PickupTime = Case when S.ServiceType = 'TRANSFER' then S.PickupTime else null end, 
                       PickupNote = Case when S.ServiceType = 'TRANSFER' then S.PickupNote else null end,  
                       DTrfDt = S.TrfDt,
                       DTrfDep = S.TrfDep, 
                       DTrfDepName = S.TrfDep, 
                       DTrfAt = S.TrfAt, 
                       DTrfArr = S.TrfArr, 
                       DTrfArrName = S.TrfArr, 
                       DPickupTime = S.PickupTime, 
                       DPickupNote = S.PickupNote,

                       RTrfDt = S.RTrfDt,
                       RTrfDep = S.RTrfDep, 
                       RTrfDepName = S.RTrfDep, 
                       RTrfAt = S.RTrfAt, 
                       RTrfArr = S.RTrfArr, 
                       RTrfArrName = S.RTrfArr, 
                       RPickupTime = S.RPickupTime, 
                       RPickupNote = S.RPickupNote,SupNote = Case when isnull(S.SupNote,'') = '' then null else S.SupNote end, 
                       S.Unit UnitCnt, S.Adult, S.Child, S.BegDate ServBegDate, S.EndDate ServEndDate, S.Duration Night, 
                       ServiceStat = case 
                                      when S.StatSer = 0 then 'New' 
                                      when S.StatSer = 1 then 'Modified' 
                                      when S.StatSer in (2,3) then 'Cancel' 
                                     else 'New' end, 
                       ServiceConf = case 
                                      when S.StatConf = 0 then 'Request' 
                                      when S.StatConf = 1 then 'OK' 
                                      when S.StatConf = 2 then 'Not Confirm' 
                                      when S.StatConf = 3 then 'No Show' 
                                     else 'Request' end, 
                       Room = Case when S.ServiceType = 'HOTEL' then S.Room else null end, 
                       Accom = Case when S.ServiceType = 'HOTEL' then S.Accom else null end, 
                       Board = Case when S.ServiceType = 'HOTEL' then S.Board else null end, 
                       AllotType = Case when S.ServiceType = 'HOTEL' then S.AllotType else null end, 
                       DailyHotelAllot = Case when S.ServiceType = 'HOTEL' then S.DailyHotelAllot else null end, 
                       FlightClass = Case when S.ServiceType = 'FLIGHT' then FlgClass else null end,

                       E1.ServiceType ExtServiceType, E1.ExtService, E1.RecID ExtServiceID, E1.BegDate ExtBegDate, E1.EndDate ExtEndDate,                        
                       E1.Duration ExtDuration, E1.Unit ExtUnit, E1.Adult ExtAdult, E1.Child ExtChild, E1.Note ExtSupNote, E1.NetPrice ExtNetPrice, E1.NetCur ExtNetCur,

                       E2.ServiceType ExtServiceType2, E2.ExtService ExtService2, E2.RecID ExtServiceID2, E2.BegDate ExtBegDate2, E2.EndDate ExtEndDate2,
                       E2.Duration ExtDuration2, E2.Unit ExtUnit2, E2.Adult ExtAdult2, E2.Child ExtChild2, E2.Note ExtSupNote2, E2.NetPrice ExtNetPrice2, E2.NetCur ExtNetCur2,

                       E3.ServiceType ExtServiceType3, E3.ExtService ExtService3, E3.RecID ExtServiceID3, E3.BegDate ExtBegDate3, E3.EndDate ExtEndDate3,
                       E3.Duration ExtDuration3, E3.Unit ExtUnit3, E3.Adult ExtAdult3, E3.Child ExtChild3, E3.Note ExtSupNote3, E3.NetPrice ExtNetPrice3, E3.NetCur ExtNetCur3, ExcPacketName =  Case when S.ServiceType = 'EXCURSION' then ISNULL((select Name from ExcursionPack with (nolock) where ExcursionPack.RecID = S.GrpPackID),(Select Name from Excursion (NOLOCK) where Code = S.Service))
                       When S.ServiceType IN (SELECT Code FROM [Service] s WHERE  [TYPE] = 'U' AND '" + CustomRegID + "' IN ('0525501','1433301') ) THEN (SELECT NAME FROM   AdService(NOLOCK)  WHERE  AdService.Service = s.ServiceType AND AdService.Code = S.Service) " +
                      @"                      When S.ServiceType = 'RENTING' Then (Select Name From Renting (NOLOCK) where Code = S.Service) Else '' end, S.NetPrice, S.NetCur, S.SalePrice, S.SaleCur, S.CrtDate ServCrtDate, S.SeqNo,
                       SunriseHT = Case when S.ServiceType = 'HOTEL' then 
                                   ISNULL( (Select Name from HTheme (NOLOCK) where RecID = 
                                           (Select Top 1 ThemeID from HotelTheme (NOLOCK) where Hotel = S.Service and Market = R.PLMarket and ISNULL(GenChk1,0) = 1)),'')
                       else '' end                     
                From ResMain R (NOLOCK) ";
            // Replacing Sql drops the first batch text, which has already run. From here Sql
            // builds the detail query.
            Sql = SelectSql;
            // ResCon links each service to its customers, so a service with three linked customers
            // yields three rows. The Users join is a left join, so a missing author leaves
            // AuthorUser and AuthorMail null.
            Sql += " JOIN ResService S (NOLOCK) on S.ResNo = R.ResNo ";
            Sql += " JOIN ResCon RC (NOLOCK) on RC.ResNo = S.ResNo and RC.ServiceID = S.RecID  ";
            Sql += " join Supplier Sup (nolock) on Sup.Code = S.Supplier ";
            Sql += " JOIN ResCust C (NOLOCK) on C.ResNo = RC.ResNo and RC.CustNo = C.CustNo  ";
            Sql += " Left JOIN Users U (NOLOCK) on U.Code = R.AuthorUser ";

            // OUTER APPLY keeps the service row when no FlightDay matches, leaving DepAirPort and
            // ArrAirPort null. Each matching FlightDay row adds a separate output row.
            Sql += " outer apply " +
                   "  ( " +
                   "    Select DepAirPort, ArrAirPort From FlightDay (nolock) " +
                   "    where S.ServiceType = 'FLIGHT' and FlightNo = S.Service and FlyDate = S.BegDate " +
                   "  ) FD ";

            // The transfer's type, direction and name are found only for TRANSFER services. The
            // Direction read here also feeds the TH lookup and the transfer columns.
            Sql += " outer apply " +
                   "  ( " +
                   "    Select TrfType, Direction, Name From Transfer (nolock) " +
                   "    where S.ServiceType = 'TRANSFER' and Code = S.Service  " +
                   "  ) T ";

            // The hotel name is looked up only for HOTEL services and supplies ServiceName for
            // them.
            Sql += " outer apply " +
                   "  ( " +
                   "    Select Name From Hotel (nolock) " +
                   "    where S.ServiceType = 'HOTEL' and Code = S.Service " +
                   "  ) H ";

            // E1, E2 and E3 take the first three extension rows of this service that are linked to
            // this customer in ResConExt, in RecID order. For example, RecIDs 5, 8, 9 and 12 give
            // E1=5, E2=8 and E3=9, and 12 is dropped. When E1 is empty, E1.RecID is null, so
            // "E.RecID <> E1.RecID" is never true and E2 and E3 stay empty as well.
            Sql += " outer apply " +
                   "  ( " +
                   "    Select Top 1 * From ResServiceExt E (nolock) " +
                   "    where E.ResNo = S.ResNo and E.ServiceID = S.RecID and " +
                   "          exists (Select CustNo From ResConExt (NOLOCK) where ResNo = S.ResNo and ServiceID = E.RecID and CustNo = C.CustNo) " +
                   "        order by E.RecID " +
                   "  ) E1 ";

            Sql += " outer apply " +
                   "  ( " +
                   "    Select Top 1 * From ResServiceExt E (nolock) " +
                   "    where E.ResNo = S.ResNo and E.ServiceID = S.RecID and " +
                   "          E.RecID <> E1.RecID and " +
                   "          exists (Select CustNo From ResConExt (NOLOCK) where ResNo = S.ResNo and ServiceID = E.RecID and CustNo = C.CustNo) " +
                   "        order by E.RecID " +
                   "  ) E2 ";

            Sql += " outer apply " +
                   "  ( " +
                   "    Select Top 1 * From ResServiceExt E (nolock) " +
                   "    where E.ResNo = S.ResNo and E.ServiceID = S.RecID and " +
                   "          E.RecID <> E1.RecID and E.RecID <> E2.RecID and " +
                   "          exists (Select CustNo From ResConExt (NOLOCK) where ResNo = S.ResNo and ServiceID = E.RecID and CustNo = C.CustNo) " +
                   "        order by E.RecID " +
                   "  ) E3 ";

            // For a transfer, TH finds a hotel service in the same reservation whose supplier
            // value differs from the transfer's supplier and whose date lines up with the
            // transfer. A 'F' transfer on the hotel's start date matches when the hotel starts on
            // the reservation BegDate. In every other case the transfer date must equal the hotel
            // EndDate.
            Sql +=
                   " outer apply " +
                   "  ( " +
                   "    Select Top 1 SS.Service, HH.Name, HH.Code " +
                   "    From ResService SS (nolock) " +
                   "    join Supplier HSup (nolock) on HSup.Code = SS.Supplier " +
                   "    join Hotel HH (nolock) on HH.Code = SS.Service " +
                   "    where SS.ResNo = S.ResNo and S.ServiceType = 'TRANSFER' and SS.ServiceType = 'HOTEL' and dbo.IsEmpty(HSup.HandlingSupplier, HSup.Code) <> S.Supplier and " +
                   "    S.BegDate = case " +
                   "                when T.Direction='F' and R.BegDate = SS.BegDate then SS.BegDate " +
                   "                when T.Direction='B' and R.EndDate = SS.EndDate then SS.EndDate " +
                   "                else SS.EndDate " +
                   "                end " +
                   "  ) TH ";

            // The transfer end-point codes choose which table resolves TrfDep and TrfArr: 0
            // selects Flight, 1 Hotel and 2 Location. Any other code makes the CASE null, so the
            // join finds nothing. The WHERE clause limits rows to reservations in #ResList and
            // repeats the per-service supplier test from the first batch.
            Sql += " left join Flight DepF (nolock) on DepF.Code = Case when S.TrfDt = 0 then S.TrfDep else Null end " +
                   " left join Hotel  DepH (nolock) on DepH.Code = Case when S.TrfDt = 1 then S.TrfDep else Null end " +
                   " left join Location DepL (nolock) on DepL.RecID = Case when S.TrfDt = 2 then S.TrfDep else Null end " +
                   " left join Flight ArrF (nolock) on ArrF.Code = Case when S.TrfAt = 0 then S.TrfArr else Null end " +
                   " left join Hotel  ArrH (nolock) on ArrH.Code = Case when S.TrfAt = 1 then S.TrfArr else Null end " +
                   " left join Location ArrL (nolock) on ArrL.RecID = Case when S.TrfAt = 2 then S.TrfArr else Null end " +
                   " Where Exists(Select * From #ResList Where ResNo=R.ResNo) and ((( dbo.IsEmpty(Sup.HandlingSupplier, Sup.Code) in (" + supplierList + ") ) " +
                                                          " and (not S.ServiceType in ('FLIGHT','TRANSPORT'))) " +
                                                          " or (S.ServiceType in ('FLIGHT','TRANSPORT') and " +
                                                          " exists(Select * from ResService (NOLOCK)" +
                                                          "           join Supplier sSup (nolock) on SSup.Code = ResService.Supplier " +
                                                           "          where ResNo = S.ResNo and dbo.IsEmpty(sSup.HandlingSupplier, sSup.Code) in (" + supplierList + ") and " +
                                                          " S.ServiceType not in ('VISA','INSURANCE'))))" +
                    "                   ";

            // The reservation-number filter is added before the optional union, so it restricts
            // only the main part.
            if (!string.IsNullOrEmpty(WebResNo))
            {
                string resNoList = "";
                foreach (string resNo in WebResNo.Split(','))
                {
                    if (resNoList != "") resNoList += ",";
                    // Each number is trimmed, stripped of surrounding quotes and quoted again with
                    // inner quotes doubled. For example, " 'R1',R2" becomes 'R1','R2'.
                    resNoList += "'" + resNo.Trim().Trim('\'').Replace("'", "''") + "'";
                }
                Sql += " and R.ResNo in (" + resNoList + ") ";
            }

            // For 0970301, a union adds FLIGHT services from reservations that have no HOTEL,
            // TRANSFER or EXCURSION service and whose SendSupplier is null or 'W'. This part does
            // not read #ResList, so TOP 100 and the WebResNo filter do not apply. It uses a fixed
            // 30-day window and requires GETDATE() to have reached the OptDate. The departure or
            // arrival city must also be in a country where a listed supplier is located. UNION
            // removes rows that are duplicated across both parts.
            if (CustomRegID == "0970301")
            {
                Sql += " union " + SelectSql + " JOIN ResService S (NOLOCK) on S.ResNo = R.ResNo and S.ServiceType in ('FLIGHT') " +
                        " and isnull(S.SendSupplier,'W') = 'W' and not  exists(Select ResNo From ResService SS (NOLOCK) where SS.ResNo = R.ResNo and ((ServiceType IN ('HOTEL','TRANSFER','EXCURSION')) OR ((ServiceType IN ('RENTING')) AND ('" + CustomRegID + "' IN ('0525501','1433301'))) OR ( ServiceType IN (SELECT Code FROM [Service] s WHERE  [TYPE] = 'U' AND '" + CustomRegID + "' IN ('0525501','1433301') ) ) ) ) " +
                       " JOIN ResCon RC (NOLOCK) on RC.ResNo = S.ResNo and RC.ServiceID = S.RecID " +
                       "join Supplier Sup (nolock) on Sup.Code = S.Supplier " +
                       "JOIN ResCust C (NOLOCK) on C.ResNo = RC.ResNo and RC.CustNo = C.CustNo " +
                       "Left JOIN Users U (NOLOCK) on U.Code = R.AuthorUser " +

                       " outer apply " +
                       "  ( " +
                       "    Select DepAirPort, ArrAirPort From FlightDay (nolock) " +
                       "    where S.ServiceType = 'FLIGHT' and FlightNo = S.Service and FlyDate = S.BegDate " +
                       "  ) FD " +

                       " outer apply " +
                       "  ( " +
                       "    Select TrfType, Direction, Name From Transfer (nolock) " +
                       "    where S.ServiceType = 'TRANSFER' and Code = S.Service  " +
                       "  ) T " +

                       " outer apply " +
                       "  ( " +
                       "    Select Name From Hotel (nolock) " +
                       "    where S.ServiceType = 'HOTEL' and Code = S.Service " +
                       "  ) H " +

                       " outer apply " +
                       "  ( " +
                       "    Select Top 1 * From ResServiceExt E (nolock) " +
                       "    where E.ResNo = S.ResNo and E.ServiceID = S.RecID and " +
                       "          exists (Select CustNo From ResConExt (NOLOCK) where ResNo = S.ResNo and ServiceID = E.RecID and CustNo = C.CustNo) " +
                       "        order by E.RecID " +
                       "  ) E1 " +

                       " outer apply " +
                       "  ( " +
                       "    Select Top 1 * From ResServiceExt E (nolock) " +
                       "    where E.ResNo = S.ResNo and E.ServiceID = S.RecID and " +
                       "          E.RecID <> E1.RecID and " +
                       "          exists (Select CustNo From ResConExt (NOLOCK) where ResNo = S.ResNo and ServiceID = E.RecID and CustNo = C.CustNo) " +
                       "        order by E.RecID " +
                       "  ) E2 " +

                       " outer apply " +
                       "  ( " +
                       "    Select Top 1 * From ResServiceExt E (nolock) " +
                       "    where E.ResNo = S.ResNo and E.ServiceID = S.RecID and " +
                       "          E.RecID <> E1.RecID and E.RecID <> E2.RecID and " +
                       "          exists (Select CustNo From ResConExt (NOLOCK) where ResNo = S.ResNo and ServiceID = E.RecID and CustNo = C.CustNo) " +
                       "        order by E.RecID " +
                       "  ) E3 " +

            " outer apply  " +
                   "  ( " +
                   "    Select Top 1 SS.Service, HH.Name, HH.Code " +
                   "    From ResService SS (nolock) " +
                   "    join Supplier HSup (nolock) on HSup.Code = SS.Supplier " +
                   "    join Hotel HH (nolock) on HH.Code = SS.Service where SS.ResNo = S.ResNo and S.ServiceType = 'TRANSFER' and SS.ServiceType = 'HOTEL' and dbo.IsEmpty(HSup.HandlingSupplier, HSup.Code) <> S.Supplier and " +
                   "    S.BegDate = case " +
                   "                when T.Direction='F' and R.BegDate = SS.BegDate then SS.BegDate " +
                   "                when T.Direction='B' and R.EndDate = SS.EndDate then SS.EndDate " +
                   "                else SS.EndDate " +
                   "                end " +
                   "  ) TH "+

                   " left join Flight DepF (nolock) on DepF.Code = Case when S.TrfDt = 0 then S.TrfDep else Null end " +
                   " left join Hotel  DepH (nolock) on DepH.Code = Case when S.TrfDt = 1 then S.TrfDep else Null end " +
                   " left join Location DepL (nolock) on DepL.RecID = Case when S.TrfDt = 2 then S.TrfDep else Null end " +
                   " left join Flight ArrF (nolock) on ArrF.Code = Case when S.TrfAt = 0 then S.TrfArr else Null end " +
                   " left join Hotel  ArrH (nolock) on ArrH.Code = Case when S.TrfAt = 1 then S.TrfArr else Null end " +
                   " left join Location ArrL (nolock) on ArrL.RecID = Case when S.TrfAt = 2 then S.TrfArr else Null end " +

                       " Where OBJECT_ID('TempDB.dbo.##ER_'+R.ResNo) is Null and GetDate()>DATEADD(SECOND, 31, R.RecCrtDate) and " +
                       " GetDate()<=DATEADD(day, 30, R.EndDate) and R.ResStat <> 9 and S.ServiceType in ('FLIGHT') " +
                       " and GETDATE()>= IsNull(R.OptDate,0) and exists (Select * From Location (NOLOCK) Where RecID in (R.DepCity,R.ArrCity) and Country in (Select Country from Location (NOLOCK) Where RecID in (Select Location from Supplier (NOLOCK) Where dbo.IsEmpty(HandlingSupplier,Code) in (" + supplierList + ") ) )) ";
            }

            // The ORDER BY applies to the whole result, including the union. Rows come out grouped
            // by reservation (newest number first), then by customer, then by service date and
            // sequence.
            Sql += " order by R.ResNo desc, C.CustNo, S.BegDate, S.SeqNo, S.Service ";

            // Runs the detail query on the same connection that created #ResList.
            dtReservations = MyDB.ExecuteDataTable(Sql);
            // Rows are not grouped. Each joined row becomes its own list entry, so one reservation
            // repeats for every service and customer pair.
            foreach (System.Data.DataRow dr in dtReservations.Rows)
            {
                tTVReservationResult = new TTVReservationResult();
                // For 0970801, Operator is the departure city name, '_' and the Operator column. A
                // null city or Operator makes the SQL value null, and ToString then gives "".
                if (CustomRegID == "0970801")
                {
                    tTVReservationResult.Operator = dr["TelretroTurop"].ToString();
                }
                else
                {
                    tTVReservationResult.Operator = dr["PLOperator"].ToString() + dr["Office"].ToString();
                }

                // This runs after the previous choice, so when SplitToOperator is 1 it overwrites
                // the value set for 0970801 as well.
                if (SplitToOperator == 1)
                {
                    tTVReservationResult.Operator = dr["PLOperator"].ToString() + dr["Office"].ToString() + "_" + dr["Agency"].ToString();
                }

                tTVReservationResult.ResNo = dr["ResNo"].ToString();
                // Null date columns become DateTime.MinValue, null integer and decimal columns
                // become -1, and null text columns become "" through ToString.
                tTVReservationResult.BegDate = dr["BegDate"] != DBNull.Value ? Convert.ToDateTime(dr["BegDate"]) : DateTime.MinValue;
                tTVReservationResult.EndDate = dr["EndDate"] != DBNull.Value ? Convert.ToDateTime(dr["EndDate"]) : DateTime.MinValue;
                tTVReservationResult.OptDate = dr["OptDate"] != DBNull.Value ? Convert.ToDateTime(dr["OptDate"]) : DateTime.MinValue;
                tTVReservationResult.ResDate = dr["ResDate"] != DBNull.Value ? Convert.ToDateTime(dr["ResDate"]) : DateTime.MinValue;
                tTVReservationResult.ResNote = dr["ResNote"].ToString();
                tTVReservationResult.Code1 = dr["Code1"].ToString();
                tTVReservationResult.Code2 = dr["Code2"].ToString();
                tTVReservationResult.Code3 = dr["Code3"].ToString();
                tTVReservationResult.Code4 = dr["Code4"].ToString();
                tTVReservationResult.ResStat = dr["ResStat"].ToString();
                tTVReservationResult.DepCity = dr["DepCity"].ToString();
                tTVReservationResult.ArrCity = dr["ArrCity"].ToString();
                // Integers go through their string form before Convert.ToInt32, so a non-integer
                // value throws instead of being truncated.
                tTVReservationResult.CustNo = dr["CustNo"] != DBNull.Value ? Convert.ToInt32(dr["CustNo"].ToString()) : -1;
                tTVReservationResult.SurName = dr["Surname"].ToString();
                tTVReservationResult.Name = dr["Name"].ToString();
                tTVReservationResult.BirtDay = dr["BirtDay"] != DBNull.Value ? Convert.ToDateTime(dr["BirtDay"]) : DateTime.MinValue;
                tTVReservationResult.Age = dr["Age"] != DBNull.Value ? Convert.ToInt32(dr["Age"].ToString()) : -1;
                tTVReservationResult.TitleCode = dr["TitleCode"] != DBNull.Value ? Convert.ToInt32(dr["TitleCode"].ToString()) : -1;
                tTVReservationResult.Title = dr["Title"].ToString();
                tTVReservationResult.PassNr = dr["PassNr"].ToString();
                tTVReservationResult.Nation = dr["Nation"].ToString();
                tTVReservationResult.ServiceType = dr["ServiceType"].ToString();
                tTVReservationResult.Service = dr["Service"].ToString();
                tTVReservationResult.ServiceID = dr["ServiceID"] != DBNull.Value ? Convert.ToInt32(dr["ServiceID"].ToString()) : -1;
                tTVReservationResult.DepLocation = dr["DepLocation"].ToString();
                tTVReservationResult.ArrLocation = dr["ArrLocation"].ToString();
                tTVReservationResult.ServiceName = dr["ServiceName"].ToString();
                tTVReservationResult.DepAirPort = dr["DepAirPort"].ToString();
                tTVReservationResult.ArrAirPort = dr["ArrAirPort"].ToString();
                tTVReservationResult.TrfType = dr["TrfType"].ToString();
                tTVReservationResult.TrfDirection = dr["TrfDirection"].ToString();
                // Transfer codes are passed on as text, so a code of 1 becomes "1" and null
                // becomes "".
                tTVReservationResult.TrfDt = dr["TrfDt"].ToString();
                tTVReservationResult.TrfDep = dr["TrfDep"].ToString();
                tTVReservationResult.TrfDepName = dr["TrfDepName"].ToString();
                tTVReservationResult.TrfAt = dr["TrfAt"].ToString();
                tTVReservationResult.TrfArr = dr["TrfArr"].ToString();
                tTVReservationResult.TrfArrName = dr["TrfArrName"].ToString();
                // PickupTime is null in SQL for non-transfer services, so those entries carry
                // DateTime.MinValue.
                tTVReservationResult.PickupTime = dr["PickupTime"] != DBNull.Value ? Convert.ToDateTime(dr["PickupTime"]) : DateTime.MinValue;
                tTVReservationResult.PickupNote = dr["PickupNote"].ToString();
                tTVReservationResult.SupNote = dr["SupNote"].ToString();
                tTVReservationResult.DTrfDt = dr["DTrfDt"].ToString();
                tTVReservationResult.DTrfDep = dr["DTrfDep"].ToString();
                tTVReservationResult.DTrfDepName = dr["DTrfDepName"].ToString();
                tTVReservationResult.DTrfAt = dr["DTrfAt"].ToString();
                tTVReservationResult.DTrfArr = dr["DTrfArr"].ToString();
                tTVReservationResult.DTrfArrName = dr["DTrfArrName"].ToString();
                tTVReservationResult.DPickupTime = dr["DPickupTime"] != DBNull.Value ? Convert.ToDateTime(dr["DPickupTime"]) : DateTime.MinValue;
                tTVReservationResult.DPickupNote = dr["DPickupNote"].ToString();
                tTVReservationResult.RTrfDt = dr["RTrfDt"].ToString();
                tTVReservationResult.RTrfDep = dr["RTrfDep"].ToString();
                tTVReservationResult.RTrfDepName = dr["RTrfDepName"].ToString();
                tTVReservationResult.RTrfAt = dr["RTrfAt"].ToString();
                tTVReservationResult.RTrfArr = dr["RTrfArr"].ToString();
                tTVReservationResult.RTrfArrName = dr["RTrfArrName"].ToString();
                tTVReservationResult.RPickupTime = dr["RPickupTime"] != DBNull.Value ? Convert.ToDateTime(dr["RPickupTime"]) : DateTime.MinValue;
                tTVReservationResult.RPickupNote = dr["RPickupNote"].ToString();
                tTVReservationResult.UnitCnt = dr["UnitCnt"] != DBNull.Value ? Convert.ToInt32(dr["UnitCnt"].ToString()) : -1;
                tTVReservationResult.Adult = dr["Adult"] != DBNull.Value ? Convert.ToInt32(dr["Adult"].ToString()) : -1;
                tTVReservationResult.Child = dr["Child"] != DBNull.Value ? Convert.ToInt32(dr["Child"].ToString()) : -1;
                tTVReservationResult.ServBegDate = dr["ServBegDate"] != DBNull.Value ? Convert.ToDateTime(dr["ServBegDate"]) : DateTime.MinValue;
                tTVReservationResult.ServEndDate = dr["ServEndDate"] != DBNull.Value ? Convert.ToDateTime(dr["ServEndDate"]) : DateTime.MinValue;
                tTVReservationResult.Night = dr["Night"] != DBNull.Value ? Convert.ToInt32(dr["Night"].ToString()) : -1;
                tTVReservationResult.Room = dr["Room"].ToString();
                tTVReservationResult.Accom = dr["Accom"].ToString();
                tTVReservationResult.Board = dr["Board"].ToString();
                tTVReservationResult.AllotType = dr["AllotType"].ToString();
                tTVReservationResult.DailyHotelAllot = dr["DailyHotelAllot"].ToString();
                tTVReservationResult.FlightClass = dr["FlightClass"].ToString();

                // These fields copy E1, the lowest-RecID extension linked to this customer. They
                // are -1 or empty when the customer has no extension on the service.
                tTVReservationResult.ExtServiceType = dr["ExtServiceType"].ToString();
                tTVReservationResult.ExtService = dr["ExtService"].ToString();
                tTVReservationResult.ExtServiceID = dr["ExtServiceID"] != DBNull.Value ? Convert.ToInt32(dr["ExtServiceID"].ToString()) : -1;
                tTVReservationResult.ExtBegDate = dr["ExtBegDate"] != DBNull.Value ? Convert.ToDateTime(dr["ExtBegDate"]) : DateTime.MinValue;
                tTVReservationResult.ExtEndDate = dr["ExtEndDate"] != DBNull.Value ? Convert.ToDateTime(dr["ExtEndDate"]) : DateTime.MinValue;
                tTVReservationResult.ExtDuration = dr["ExtDuration"] != DBNull.Value ? Convert.ToInt32(dr["ExtDuration"].ToString()) : -1;
                tTVReservationResult.ExtUnit = dr["ExtUnit"] != DBNull.Value ? Convert.ToInt32(dr["ExtUnit"].ToString()) : -1;
                tTVReservationResult.ExtAdult = dr["ExtAdult"] != DBNull.Value ? Convert.ToInt32(dr["ExtAdult"].ToString()) : -1;
                tTVReservationResult.ExtChild = dr["ExtChild"] != DBNull.Value ? Convert.ToInt32(dr["ExtChild"].ToString()) : -1;
                tTVReservationResult.ExtSupNote = dr["ExtSupNote"].ToString();
                tTVReservationResult.ExtNetPrice = dr["ExtNetPrice"] != DBNull.Value ? Convert.ToDecimal(dr["ExtNetPrice"].ToString()) : -1;
                tTVReservationResult.ExtNetCur = dr["ExtNetCur"].ToString();

                // From E2 and E3 only the service code, net price and currency are copied,
                // although the query selects more of their columns.
                tTVReservationResult.ExtService2 = dr["ExtService2"].ToString();
                tTVReservationResult.ExtNetPrice2 = dr["ExtNetPrice2"] != DBNull.Value ? Convert.ToDecimal(dr["ExtNetPrice2"].ToString()) : -1;
                tTVReservationResult.ExtNetCur2 = dr["ExtNetCur2"].ToString();

                tTVReservationResult.ExtService3 = dr["ExtService3"].ToString();
                tTVReservationResult.ExtNetPrice3 = dr["ExtNetPrice3"] != DBNull.Value ? Convert.ToDecimal(dr["ExtNetPrice3"].ToString()) : -1;
                tTVReservationResult.ExtNetCur3 = dr["ExtNetCur3"].ToString();

                tTVReservationResult.ExcPacketName = dr["ExcPacketName"].ToString();
                tTVReservationResult.ConfStat = dr["ConfStat"].ToString();
                tTVReservationResult.ServiceConf = dr["ServiceConf"].ToString();
                tTVReservationResult.ServiceStat = dr["ServiceStat"].ToString();
                tTVReservationResult.AuthorUser = dr["AuthorUser"].ToString();
                tTVReservationResult.AuthorMail = dr["AuthorMail"].ToString();
                tTVReservationResult.Agency = dr["Agency"].ToString();

                tTVReservationResult.HoneyMoonRes = dr["HoneyMoonRes"].ToString();
                tTVReservationResult.NetPrice = dr["NetPrice"] != DBNull.Value ? Convert.ToDecimal(dr["NetPrice"].ToString()) : -1;
                tTVReservationResult.NetCur = dr["NetCur"].ToString();
                tTVReservationResult.SalePrice = dr["SalePrice"] != DBNull.Value ? Convert.ToDecimal(dr["SalePrice"].ToString()) : -1;
                tTVReservationResult.SaleCur = dr["SaleCur"].ToString();

                tTVReservationResult.ServCrtDate = dr["ServCrtDate"] != DBNull.Value ? Convert.ToDateTime(dr["ServCrtDate"]) : DateTime.MinValue;

                // Filled from the SunriseHT column, which is an empty string for non-hotel
                // services and for hotels with no matching theme.
                tTVReservationResult.HotelTheme = dr["SunriseHT"].ToString();

                // A new object is added for each row, so no entry shares state with another.
                ListReturn.Add(tTVReservationResult);
            }

            // The connection is closed only after every row has been mapped.
            MyDB.CloseConnection();

            // The list is empty when no row matched and holds one entry per joined row otherwise.
            return ListReturn;

        }
    }
}
