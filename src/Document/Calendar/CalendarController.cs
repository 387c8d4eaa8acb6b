/*
 * Exposes calendar endpoints that read events in a filtered range, read per-month occupancy
 * figures, list task templates, add or update events, and link a treatment to a calendar entry.
 * Every action creates its own CalendarRepository from the caller's connection string and, where
 * the route has one, forwards the session uuid unchanged. Read actions package their data with
 * CreateResult. Write actions take a boolean result and an error string from the repository's out
 * parameter and copy them into ReturnClass directly, without a data payload. Failures are reported
 * in the body with success false under an HTTP 200 status.
 */
using VetWebApi.Attributes;
using VetWebApi.Repository;
using VetWebApi.Models;
using VetWebApi.Models.Document;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Models.Calendar;

namespace VetWebApi.Document.Calendar
{
    public class CalendarController : Controllers.BaseController
    {
        /// <summary>
        /// Returns a list of calendar entries within a date & time range
        /// </summary>
        /// <param name="uuid">Guid of the current session</param>
        /// <param name="filterParams">Filter for the list</param>
        [HttpPost]
        [ResponseType(typeof(List<CalendarEvent>))]
        [IncludeInApiExplorer]
        [Route("api/calendar/events/{uuid}")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetCalendarEntries(string uuid, [FromBody] CalendarFilterParams filterParams)
        {
            var returnClass = new ReturnClass();

            try
            {
                CalendarRepository calendarRepository = new CalendarRepository(GetSqlConnectionStringFromUser());
                // filterParams comes from the request body and uuid from the route; both go to the
                // repository exactly as received.
                var calendarEvents = calendarRepository.GetCalendarEvents(filterParams, uuid);

                CreateResult(calendarEvents, calendarEvents.GetType(), ref returnClass, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }

        /// <summary>
        /// Returns a occupation prediction from a month with given filter parms like team or user
        /// </summary>
        /// <param name="uuid">Session guid</param>
        /// <param name="filterParams">Parameter instance</param>
        [HttpPost]
        [ResponseType(typeof(List<CalendarEvent>))]
        [IncludeInApiExplorer]
        [Route("api/calendar/events/occupancy/{uuid}")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetCalendarMonthOccupancy(string uuid, [FromBody] CalendarFilterParams filterParams)
        {
            var returnClass = new ReturnClass();

            try
            {
                CalendarRepository calendarRepository = new CalendarRepository(GetSqlConnectionStringFromUser());
                // The declared type is IEnumerable<int>, but GetType reports the concrete
                // collection the repository returned, and that runtime type is what CreateResult
                // receives.
                IEnumerable<int> calendarEvents = calendarRepository.GetMonthOccupancyData(filterParams, uuid);

                CreateResult(calendarEvents, calendarEvents.GetType(), ref returnClass, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }


        /// <summary>
        /// Returns the calendar task templates
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(List<CalendarEvent>))]
        [IncludeInApiExplorer]
        [Route("api/calendar/templates")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetCalendarTaskTemplates()
        {
            var returnClass = new ReturnClass();

            try
            {
                CalendarRepository calendarRepository = new CalendarRepository(GetSqlConnectionStringFromUser());
                // Templates come from the repository's offline getter; this action takes no
                // filter, body or session id.
                var templates = calendarRepository.GetCalendarTaskTemplatesOffline();
                CreateResult(templates, templates.GetType(), ref returnClass, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }

        /// <summary>
        /// Adds a new entry to the table an returns it. For adding an appointment the AcCalendarID has to be 0.
        /// </summary>
        ///  <param name="acType">Type of question/answer class -> apointment or general</param>
        /// <param name="uuid">Guid of the current session</param>
        /// <param name="eventData">Event data to add</param>
        [HttpPost]
        [ResponseType(typeof(List<CalendarEvent>))]
        [IncludeInApiExplorer]
        [Route("api/calendar/apointment/add/{acType}/{uuid}")]
        public async System.Threading.Tasks.Task<IHttpActionResult> AddCalendarAppointment(string acType, string uuid, [FromBody] CalendarEvent eventData)
        {
            Models.ReturnClass returnClass = new Models.ReturnClass();
            try
            {
                // errorString starts empty, so a request whose acType matches neither branch
                // returns an empty error string.
                string errorString = "";
                // insertResult stays false when acType is neither "general" nor "apointment", so
                // an unknown type produces success false rather than an exception.
                bool insertResult = false;

                // The comparison is exact and case-sensitive, and the second branch expects the
                // spelling "apointment", which must match the route segment clients send.
                if (acType == "general")
                {
                    CalendarRepository calendarRepository = new CalendarRepository(GetSqlConnectionStringFromUser());
                    // The repository sets errorString through the out parameter, and the response
                    // carries it whether or not the insert succeeded.
                    insertResult = calendarRepository.AddUpdateCalendarGeneralEvent(eventData, uuid, out errorString);
                }
                else if (acType == "apointment")
                {
                    CalendarRepository calendarRepository = new CalendarRepository(GetSqlConnectionStringFromUser());
                    insertResult = calendarRepository.AddUpdateCalendarAppointment(eventData, uuid, out errorString);
                }

                // success and error are copied straight from the repository; no event data is
                // returned, unlike in the read actions.
                returnClass.success = insertResult;
                returnClass.error = errorString;
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            // A single return after try/catch means the success path and the exception path send
            // the same envelope shape.
            return Ok(returnClass);
        }

        /// <summary>
        /// Links a treatment to a calendar entry.
        /// </summary>
        /// <param name="uuid">Guid of the current session</param>
        /// <param name="linkData">Link data to add</param>
        [HttpPost]
        [ResponseType(typeof(List<CalendarEvent>))]
        [IncludeInApiExplorer]
        [Route("api/calendar/linktreatment/{uuid}")]
        public async System.Threading.Tasks.Task<IHttpActionResult> AddCalendarTreatmentLink(string uuid, [FromBody] LinkCalendarTreatment linkData)
        {
            Models.ReturnClass returnClass = new Models.ReturnClass();
            try
            {
                string errorString = "";
                bool insertResult = false;

                CalendarRepository calendarRepository = new CalendarRepository(GetSqlConnectionStringFromUser());
                // Follows the same write pattern as AddCalendarAppointment: linkData goes to the
                // repository as bound from the body, and the boolean result plus the out error
                // string become the response.
                insertResult = calendarRepository.InsertCalendarTreatmentLink(linkData, uuid, out errorString);

                returnClass.success = insertResult;
                returnClass.error = errorString;
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }
    }
}
