/*
 * Reads and writes calendar data for the veterinarian identified by the current database user and
 * a device uuid, opening one connection per call through the base class and running queries with
 * Dapper. Every public method except the template read first resolves a Veterinarian row through
 * fVT_GEtMobileData and uses its anUserId to filter reads or stamp inserts. Reads return events
 * with their linked animals, a per-day event count or the task-template list. Writes run inside a
 * transaction and turn failures inside it into false plus a message. General events and
 * appointments are saved through stored procedures, and an appointment save then reconciles its
 * animal links with the stored ones.
 */
using VetWebApi.Models.Calendar;
using VetWebApi.Models.PeopleAndSubject;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace VetWebApi.Repository
{
    /// <summary>
    /// Each method owns its connection and disposes it before returning. Results are fully read
    /// inside the using block, so nothing returned depends on the open connection.
    /// </summary>
    public class CalendarRepository : BaseRepository
    {
        /// <summary>
        /// The connection string is handed to the base class, which builds the connections returned
        /// by GetOpenConnection.
        /// </summary>
        public CalendarRepository(string sqlConnection) : base(sqlConnection) { }

        /// <summary>
        /// Returns the events assigned to the resolved veterinarian whose start falls in the filter
        /// range, each carrying the rows from tPA_LinkCalendarAnimals that point at it.
        /// </summary>
        public IEnumerable<CalendarEvent> GetCalendarEvents(
            CalendarFilterParams filterParams, string uuid)
        {
            using (var con = GetOpenConnection())
            {
                // First() throws if fVT_GEtMobileData returns no row for this user and uuid; the
                // exception is not caught here and reaches the caller.
                string sqlVeterinarian = @"select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)";
                Veterinarian veterinarian =
                    con.Query<Veterinarian>(sqlVeterinarian, new { uuid = uuid }).First();

                string sqlSelect = @"SELECT * FROM tPA_LinkCalendarAnimals where anCalendarQId = @anCalendarQId";
                // The subject comes from the linked appointment if there is one, otherwise from
                // the linked treatment head, through ISNULL. The inner join on
                // tPA_LinkCalendarUser with acType 'A' keeps only events linked to the given user.
                // BETWEEN includes both ends of the date range.
                string sqlSelectMain = @"SELECT c.anQId, c.*, ISNULL(ap.acSubject, h.acSubject) acSubject FROM dbo.tPA_Calendar c
                                LEFT JOIN dbo.tPA_LinkCalendarAppointment a ON c.anQId = a.anCalendarQId
                                LEFT JOIN dbo.tVT_VetAppointment ap ON ap.anQID = a.anAppointmentQId 
                                LEFT JOIN dbo.tPA_LinkCalendarTreatment t ON c.anQId = t.anCalendarQId
                                LEFT JOIN dbo.tVT_TreatmentHead h ON h.anQID = t.anTreatmentQId
								JOIN dbo.tPA_LinkCalendarUser lc ON lc.anCalendarQId = c.anQId AND lc.acType = 'A'
                                WHERE c.adDateStart BETWEEN @dateFrom AND @dateTo AND lc.anUserID = @userId";
                IEnumerable<CalendarEvent> calendarEvents =
                    con.Query<CalendarEvent>(sqlSelectMain, new
                    {
                        dateFrom = filterParams.dateFrom,
                        dateTo = filterParams.dateTo,
                        userId = veterinarian.anUserId
                    });
                // One extra query runs per event. Dapper's default buffered Query returns a
                // materialized list, so the linkAnimals values set here stay on the objects that
                // are returned.
                foreach (CalendarEvent calendarEvent in calendarEvents)
                {
                    calendarEvent.linkAnimals = con.Query<LinkCalendarAnimal>(sqlSelect, new
                    {
                        anCalendarQId = calendarEvent.anQId
                    });
                }

                return calendarEvents;
            }
        }

        /// <summary>
        /// Counts events per day of month for the resolved veterinarian, using the same event query
        /// as GetCalendarEvents but without loading animal links.
        /// </summary>
        public IEnumerable<int> GetMonthOccupancyData(CalendarFilterParams filterParams, string uuid)
        {
            using (var con = GetOpenConnection())
            {
                string sqlVeterinarian = @"select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)";
                Veterinarian veterinarian =
                    con.Query<Veterinarian>(sqlVeterinarian, new { uuid = uuid }).First();

                // Always 31 slots, whatever the month, so the result length is fixed. Slot 0 is
                // day 1 and slot 30 is day 31.
                List<int> events = Enumerable.Repeat(0, 31).ToList();
                string sqlSelectMain = @"SELECT c.anQId, c.*, ISNULL(ap.acSubject, h.acSubject) acSubject FROM dbo.tPA_Calendar c
                                LEFT JOIN dbo.tPA_LinkCalendarAppointment a ON c.anQId = a.anCalendarQId
                                LEFT JOIN dbo.tVT_VetAppointment ap ON ap.anQID = a.anAppointmentQId 
                                LEFT JOIN dbo.tPA_LinkCalendarTreatment t ON c.anQId = t.anCalendarQId
                                LEFT JOIN dbo.tVT_TreatmentHead h ON h.anQID = t.anTreatmentQId
                                JOIN dbo.tPA_LinkCalendarUser lc ON lc.anCalendarQId = c.anQId AND lc.acType = 'A'
                                WHERE c.adDateStart BETWEEN @dateFrom AND @dateTo AND lc.anUserID = @userId";
                IEnumerable<CalendarEvent> calendarEvents =
                    con.Query<CalendarEvent>(sqlSelectMain, new
                    {
                        dateFrom = filterParams.dateFrom,
                        dateTo = filterParams.dateTo,
                        userId = veterinarian.anUserId
                    });

                // Slots are picked by adDate, while the query filters on adDateStart. If the range
                // spans several months, events with the same day number share one slot.
                foreach (CalendarEvent calendarEvent in calendarEvents)
                {
                    // Day is 1 to 31, so day - 1 is always a valid index. For example, two events
                    // on the 5th and one on the 12th give events[4] = 2 and events[11] = 1, and
                    // every other slot stays 0.
                    int day = calendarEvent.adDate.Day;
                    events[day - 1]++;
                }

                return events;
            }
        }

        /// <summary>
        /// Returns every row of tPA_CalendarTaskTemplate sorted by acName, with no user or uuid
        /// filter.
        /// </summary>
        public IEnumerable<CalendarTaskTemplate> GetCalendarTaskTemplatesOffline()
        {
            using (var con = GetOpenConnection())
            {
                string Sql = @"select anQid, acName, anDeptQid, anTime, anWorkFlowID, acNote, abUrgentTask from tPA_CalendarTaskTemplate ORDER by acName";

                return con.Query<CalendarTaskTemplate>(Sql);
            }
        }

        /// <summary>
        /// Links a calendar entry to a treatment by inserting one row. It stamps the current time
        /// and the resolved user as both creator and last changer. It returns true with an empty
        /// cError, or false with the exception message.
        /// </summary>
        public bool InsertCalendarTreatmentLink(LinkCalendarTreatment linkCalendarTreatment, string uuid, out string cError)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                string sqlVeterinarian = @"select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)";
                // This lookup runs before the try, so a missing veterinarian throws instead of
                // coming back as cError.
                Veterinarian veterinarian =
                    conn.Query<Veterinarian>(sqlVeterinarian, new { uuid = uuid }).First();

                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        string sql = @"INSERT INTO tPA_LinkCalendarTreatment VALUES (@anCalendarQId, @anTreatmentQId, @adTimeIns, @anUserIns, @adTimeChg, @anUserChg)";

                        // Query is used only to run the INSERT, and its typed result is discarded.
                        // The positional VALUES list must match the column order of
                        // tPA_LinkCalendarTreatment.
                        conn.Query<CalendarTaskTemplate>(sql,
                        new
                        {
                            anCalendarQId = linkCalendarTreatment.anCalendarQId
                            ,anTreatmentQId = linkCalendarTreatment.anTreatmentQId
                            ,adTimeIns = DateTime.Now
                            ,anUserIns = veterinarian.anUserId
                            ,adTimeChg = DateTime.Now
                            ,anUserChg = veterinarian.anUserId
                        }, trans);

                        // Commit is reached only if the insert did not throw. In the catch path
                        // the transaction is disposed without a commit, which rolls the insert
                        // back.
                        trans.Commit();

                        cError = "";
                        return true;

                    }
                    catch (Exception ex)
                    {
                        cError = ex.Message;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares an empty #lPA_CalendarLinks in the current session. It truncates the table if
        /// it already exists on this connection, otherwise creates it, so repeated calls on one
        /// connection never fail on an existing table. It must run on the same connection and
        /// transaction as the statements that follow.
        /// </summary>
        private void createCalendarLinksTempTable(SqlConnection conn, SqlTransaction trans)
        {
            // create temp table for calendar links
            string sqlTemp = @"IF OBJECT_ID('tempdb..#lPA_CalendarLinks') IS NOT NULL
                                    TRUNCATE TABLE #lPA_CalendarLinks
                                    ELSE
                                CREATE TABLE #lPA_CalendarLinks (
                                anLinkQid INT NOT NULL DEFAULT(NULL)
                                ,acType CHAR(1) collate DATABASE_DEFAULT NULL DEFAULT('D')
                                ,acSubType CHAR(1) collate DATABASE_DEFAULT NULL DEFAULT('')
                                ,acLink VARCHAR(255) collate DATABASE_DEFAULT NULL
                                ,acFormatLink VARCHAR(255) collate DATABASE_DEFAULT NULL
                                ,acSubject VARCHAR(255) collate DATABASE_DEFAULT NULL
                                )";

            conn.Query(sqlTemp, null, trans);
        }

        /// <summary>
        /// Saves a general calendar task through pPA_PostTaskData. Department and cost driver come
        /// from the veterinarian's fixed settings, and most procedure parameters are sent as
        /// constants. cError is set to empty first so the out parameter is assigned on every return
        /// path.
        /// </summary>
        public bool AddUpdateCalendarGeneralEvent(CalendarEvent eventData, string uuid, out string cError)
        {
            cError = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                string sqlVeterinarian = @"select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)";
                Veterinarian veterinarian =
                    conn.Query<Veterinarian>(sqlVeterinarian, new { uuid = uuid }).First();

                //each vet has fixed department (ambulatory, small scale vet, animal hospital)
                Owner department;
                // An empty or null acDept skips the lookup and passes a new Owner, so @nDeptQid
                // and @cDept get that object's default values. A non-empty acDept with no match in
                // the_setsubj makes First() throw outside the try.
                if (veterinarian.acDept != null && veterinarian.acDept != "")
                {
                    string sqlDept = @"select * from the_setsubj where acSubject = @acDept";

                    department = conn.Query<Owner>(sqlDept, new
                    {
                        acDept = veterinarian.acDept
                    }).First();
                }
                else
                {
                    department = new Owner();
                }

                //each vet has fixed cost driver 
                CostDriver costDriver;
                // Same pattern as the department: the active cost driver is looked up only when
                // acCostDrvVet is set, and otherwise a default CostDriver supplies @nCostDrvQid.
                if (veterinarian.acCostDrvVet != null && veterinarian.acCostDrvVet != "")
                {
                    string sqlCostDriver = @"select acCostDrv, acName, acClassif, acStatus, acDept, acSuprCostDrv, anQId from vHE_CostDrvActive where acCostDrv = @acCostDrvVet";

                    costDriver = conn.Query<CostDriver>(sqlCostDriver, new
                    {
                        acCostDrvVet = veterinarian.acCostDrvVet
                    }).First();
                }
                else
                {
                    costDriver = new CostDriver();
                }

                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // create #lPA_CalendarLinks
                        createCalendarLinksTempTable(conn, trans);

                        // The parameter names below, including their spelling, must match the
                        // stored procedure's declared parameters exactly, because Dapper binds
                        // them by name.
                        string sp = "pPA_PostTaskData";
                        bool isUnicode = getIsUnicode();

                        var param = new DynamicParameters();

                        // inout
                        param.Add("@nQid", eventData.anQId, DbType.Int64, ParameterDirection.InputOutput);
                        param.Add("@cTitle", eventData.acTitle, DbType.String, ParameterDirection.Input, 255);
                        // Priority, workflow, status, recurrence, reminder, assignment and
                        // system-task parameters are fixed values. Every event saved here gets the
                        // same values for them, whatever else eventData holds.
                        param.Add("@nPriority", 0, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nWorkflowID", 0, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nTaskTemplateQId", eventData.anTaskTemplateQId, DbType.Int64, ParameterDirection.Input);

                        // The three dates are sent with DbType.Date.
                        param.Add("@dDate", eventData.adDate, DbType.Date, ParameterDirection.Input);
                        param.Add("@dDateStart", eventData.adDateStart, DbType.Date, ParameterDirection.Input);
                        param.Add("@dDateEnd", eventData.adDateEnd, DbType.Date, ParameterDirection.Input);
                        param.Add("@nDeptQid", department.anQId, DbType.Int64, ParameterDirection.Input);
                        param.Add("@cDept", department.acSubject, DbType.String, ParameterDirection.Input, 30);
                        param.Add("@nCostDrvQid", costDriver.anQId, DbType.Int64, ParameterDirection.Input);

                        param.Add("@nStatus", 0, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nTaskComplete", null, DbType.Int64, ParameterDirection.Input);
                        param.Add("@cNote", eventData.acNote, DbType.String, ParameterDirection.Input, 4000);
                        param.Add("@bReacurrence", 0, DbType.Byte, ParameterDirection.Input);
                        param.Add("@nReacurrInterval", 0, DbType.Int64, ParameterDirection.Input);

                        param.Add("@cReaccurenceUM", "", DbType.String, ParameterDirection.Input, 1);
                        param.Add("@cFinished", "F", DbType.String, ParameterDirection.Input, 1);
                        param.Add("@nReacurrences", -1, DbType.Int64, ParameterDirection.Input);
                        param.Add("@dReacurrenceEndTime", null, DbType.Date, ParameterDirection.Input);
                        param.Add("@bWarning", 0, DbType.Byte, ParameterDirection.Input);

                        param.Add("@nRemainderTime", 0, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nParentTaskQid", null, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nCalendarQid", 0, DbType.Int64, ParameterDirection.Input);
                        // The resolved veterinarian's user id is passed as the acting user.
                        param.Add("@p_nUserId", veterinarian.anUserId, DbType.Int64, ParameterDirection.Input);
                        param.Add("@p_bDuplicate", 0, DbType.Byte, ParameterDirection.Input);

                        param.Add("@p_bSaveAll", 0, DbType.Byte, ParameterDirection.Input);
                        param.Add("@cAssignedTo", "", DbType.String, ParameterDirection.Input, 1);
                        param.Add("@nAssignedTo", null, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nARESQid", 0, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nSystemTask", 0, DbType.Int64, ParameterDirection.Input);

                        // Runs the procedure inside the transaction. Only an exception signals
                        // failure here, since this procedure exposes no error output that the
                        // method reads.
                        conn.Query(sp, param, trans, true, null, CommandType.StoredProcedure);

                        trans.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The transaction is disposed uncommitted when leaving the using block, so
                        // the procedure's changes and the temp-table work are rolled back.
                        cError = ex.Message;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Saves an appointment through pVT_AppointmentPost. It then makes tPA_LinkCalendarAnimals
        /// for the resulting calendar id match eventData.linkAnimals, all in one transaction.
        /// </summary>
        public bool AddUpdateCalendarAppointment(CalendarEvent eventData, string uuid, out string cError)
        {
            cError = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                string sqlVeterinarian = @"select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)";
                Veterinarian veterinarian =
                    conn.Query<Veterinarian>(sqlVeterinarian, new { uuid = uuid }).First();

                //each vet has fixed department (ambulatory, small scale vet, animal hospital)
                Owner department;
                // Same department lookup as in AddUpdateCalendarGeneralEvent. A default Owner is
                // used when acDept is empty, and First() throws outside the try when no row
                // matches.
                if (veterinarian.acDept != null && veterinarian.acDept != "")
                {
                    string sqlDept = @"select * from the_setsubj where acSubject = @acDept";

                    department = conn.Query<Owner>(sqlDept, new
                    {
                        acDept = veterinarian.acDept
                    }).First();
                }
                else
                {
                    department = new Owner();
                }                

                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        string sp = "pVT_AppointmentPost";
                        bool isUnicode = getIsUnicode();

                        // The span is end minus start. For 09:00 to 10:30 it is 90 minutes; the
                        // int cast drops seconds, so a 45-second span gives 0. An end before the
                        // start gives a negative value.
                        TimeSpan apptTimeRlapse = eventData.adDateEnd - eventData.adDateStart;

                        var param = new DynamicParameters();
                        // out
                        param.Add("@cError", null, DbType.String, ParameterDirection.Output, 4000);
                        param.Add("@nQId", eventData.anQId, DbType.Int64, ParameterDirection.Input);
                        // An anQId of 0 marks a new appointment ("T"), and any other value marks
                        // an update of that record ("F").
                        param.Add("@cIsNewRecord", eventData.anQId == 0 ? "T" : "F", DbType.String, ParameterDirection.Input, 1);
                        // Sent as 0 and read back after the call as the calendar id that the
                        // animal links are keyed on.
                        param.Add("@nCalendarQId", 0, DbType.Int64, ParameterDirection.InputOutput);
                        param.Add("@nTaskTemplateQId", eventData.anTaskTemplateQId, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nStatus", 0, DbType.Int64, ParameterDirection.Input);
                        
                        // default - 0
                        param.Add("@bTransferNoteToConsensus", 0, DbType.Byte, ParameterDirection.Input);
                        param.Add("@nDeptId", department.anQId, DbType.Int64, ParameterDirection.Input);
                        param.Add("@niUserId", veterinarian.anUserId, DbType.Int64, ParameterDirection.Input);
                        param.Add("@dStart", eventData.adDateStart, DbType.Date, ParameterDirection.Input);
                        param.Add("@dEnd", eventData.adDateEnd, DbType.Date, ParameterDirection.Input);
                        param.Add("@cStatus", "0", DbType.String, ParameterDirection.Input, 1);
                        param.Add("@cSubject", eventData.acSubject, DbType.String, ParameterDirection.Input, 30);
                        param.Add("@cNote", eventData.acNote, DbType.String, ParameterDirection.Input, 4000);
                        param.Add("@cAppointmentType", "Appointment", DbType.String, ParameterDirection.Input, 30);
                        param.Add("@cEventType", "APPOINTMENT", DbType.String, ParameterDirection.Input, 50);
                        param.Add("@cSmsText", "", DbType.String, ParameterDirection.Input, 4000);
                        // The duration in minutes computed above is passed to the procedure.
                        param.Add("@nTime", (int)apptTimeRlapse.TotalMinutes, DbType.Int64, ParameterDirection.Input);
                        param.Add("@nVetId", veterinarian.anUserId, DbType.Int64, ParameterDirection.Input);

                        conn.Query(sp, param, trans, true, null, CommandType.StoredProcedure);

                        // Errors the procedure reports through @cError are different from
                        // exceptions. When cError is set, the animal links are left untouched and
                        // the method returns false without a commit, so the save rolls back.
                        cError = param.Get<string>("@cError");
                        if(String.IsNullOrEmpty(cError))
                        {
                            // Only reached when the procedure set no error, so @nCalendarQId holds
                            // the calendar id returned by the procedure.
                            long nCalendarQid = param.Get<long>("@nCalendarQId");
                            string sqlSelectAnimals = @"SELECT * FROM tPA_LinkCalendarAnimals WHERE anCalendarQId = @anCalendarQId";
                            // The existing links are read inside the same transaction, so they
                            // reflect the procedure's changes.
                            IEnumerable<LinkCalendarAnimal> linkCalendarAnimals = conn.Query<LinkCalendarAnimal>(sqlSelectAnimals, new
                            {
                                anCalendarQId = nCalendarQid
                            }, trans);
                            string sqlInsert = @"INSERT INTO tPA_LinkCalendarAnimals VALUES (@anCalendarQId, @anAnimalQId, @adTimeIns, @anUserIns, @adTimeChg, @anUserChg)";
                            string sqlDeleteBulk = @"DELETE FROM tPA_LinkCalendarAnimals WHERE anCalendarQId = @anCalendarQId AND anAnimalQId = @anAnimalQId";
                            string sqlDelete = @"DELETE FROM tPA_LinkCalendarAnimals WHERE anCalendarQId = @anCalendarQId";
                            // Three cases: incoming links with none stored means all are inserted;
                            // incoming and stored links means a diff; no incoming links means all
                            // stored ones are deleted.
                            if (eventData.linkAnimals.Count() > 0)
                            {
                                if (linkCalendarAnimals == null || linkCalendarAnimals.Count() == 0) // Insert
                                {
                                    foreach (LinkCalendarAnimal linkAnimal in eventData.linkAnimals)
                                    {
                                        conn.Query(sqlInsert, new
                                        {
                                            anCalendarQId = nCalendarQid
                                            ,anAnimalQId = linkAnimal.anAnimalQId
                                            ,adTimeIns = DateTime.Now
                                            ,anUserIns = veterinarian.anUserId
                                            ,adTimeChg = DateTime.Now
                                            ,anUserChg = veterinarian.anUserId
                                        }, trans);
                                    }
                                }
                                else // Update
                                {
                                    // Insert
                                    foreach (LinkCalendarAnimal linkAnimal in eventData.linkAnimals)
                                    {
                                        // The stored list is read once, before this loop. An
                                        // animal id repeated in the incoming list and not yet
                                        // stored is therefore inserted once per occurrence.
                                        if (!linkCalendarAnimals.Any(existing => existing.anAnimalQId == linkAnimal.anAnimalQId))
                                        {
                                            conn.Query(sqlInsert, new
                                            {
                                                anCalendarQId = nCalendarQid
                                                ,anAnimalQId = linkAnimal.anAnimalQId
                                                ,adTimeIns = DateTime.Now
                                                ,anUserIns = veterinarian.anUserId
                                                ,adTimeChg = DateTime.Now
                                                ,anUserChg = veterinarian.anUserId
                                            }, trans);
                                        }
                                    }
                                    // Delete bulk
                                    foreach (LinkCalendarAnimal linkAnimal in linkCalendarAnimals)
                                    {
                                        // Stored links whose animal is absent from the incoming
                                        // list are removed one by one. For example, stored {1,2}
                                        // with incoming {2,3} inserts 3 and deletes 1, and leaves
                                        // 2 untouched.
                                        if (!eventData.linkAnimals.Any(incoming => incoming.anAnimalQId == linkAnimal.anAnimalQId))
                                        {
                                            conn.Query(sqlDeleteBulk, new
                                            {
                                                anCalendarQId = nCalendarQid
                                                ,anAnimalQId = linkAnimal.anAnimalQId
                                            }, trans);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Delete by nCalendarQid
                                if(eventData.linkAnimals.Count() == 0 && linkCalendarAnimals.Count() > 0)
                                {
                                    // Removes every link for this calendar id in one statement. It
                                    // runs only when something is stored, so an empty incoming
                                    // list with nothing stored issues no statement.
                                    conn.Query(sqlDelete, new
                                    {
                                        anCalendarQId = nCalendarQid
                                    }, trans);
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                        // Commit covers the procedure call and all link changes together. Any
                        // exception before it leaves them all uncommitted.
                        trans.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The exception message replaces any earlier value of cError. The
                        // transaction is disposed without a commit.
                        cError = ex.Message;
                        return false;
                    }
                }
            }
        }
    }
}
