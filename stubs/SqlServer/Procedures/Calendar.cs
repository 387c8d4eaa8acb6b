// Stand-in for Microsoft SQL Server: the ERP calendar procedures pPA_PostTaskData (a general task) and
// pVT_AppointmentPost (a vet appointment), writing the rows the calendar events route reads back.
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>Runs T-SQL with the given parameters; the key of the row it inserted, if any.</summary>
    static long RunForKey(Engine e, string tsql, Dictionary<string, object> p)
    {
        e.Run(tsql, p, []);
        return (long)e.Query("SELECT last_insert_rowid()")[0][0];
    }

    static long ChangedRows(Engine e) => (long)e.Query("SELECT changes()")[0][0];

    /// <summary>Creates (@nQid = 0) or changes the task @nQid, assigned to the user @p_nUserId; @nQid returns its key.</summary>
    static void pPA_PostTaskData(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        var p = ParamValues(a);
        long id = SqlType.ToLong(p["@nQid"]) ?? 0;
        const string set = "adDate = @dDate, adDateStart = @dDateStart, adDateEnd = @dDateEnd, acNote = @cNote, acStatus = @nStatus, acTitle = @cTitle, anTaskTemplateQId = @nTaskTemplateQId";
        if (id != 0) RunForKey(e, $"UPDATE tPA_Calendar SET {set} WHERE anQId = @nQid", p);
        else
        {
            p["@nQid"] = id = RunForKey(e, "INSERT INTO tPA_Calendar (adDate, adDateStart, adDateEnd, acNote, acStatus, acTitle, anTaskTemplateQId) " +
                "VALUES (@dDate, @dDateStart, @dDateEnd, @cNote, @nStatus, @cTitle, @nTaskTemplateQId)", p);
            RunForKey(e, "INSERT INTO tPA_LinkCalendarUser (anCalendarQId, acType, anUserID) VALUES (@nQid, 'A', @p_nUserId)", p);
        }
        a["@nqid"].Value = id;
    }

    /// <summary>Creates (@cIsNewRecord 'T') or changes the appointment of calendar entry @nQId for the owner @cSubject,
    /// assigned to the vet @nVetId; @nCalendarQId returns the calendar key, @cError why nothing was saved.</summary>
    static void pVT_AppointmentPost(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        var p = ParamValues(a);
        const string calendar = "adDate = @dStart, adDateStart = @dStart, adDateEnd = @dEnd, acNote = @cNote, acStatus = @cStatus, acTitle = @cAppointmentType, anTaskTemplateQId = @nTaskTemplateQId";
        if (SqlType.ToText(p["@cIsNewRecord"]) == "T")
        {
            p["@nAppointmentQId"] = RunForKey(e, "INSERT INTO tVT_VetAppointment (acSubject) VALUES (@cSubject)", p);
            p["@nCalendarQId"] = RunForKey(e, "INSERT INTO tPA_Calendar (adDate, adDateStart, adDateEnd, acNote, acStatus, acTitle, anTaskTemplateQId) " +
                "VALUES (@dStart, @dStart, @dEnd, @cNote, @cStatus, @cAppointmentType, @nTaskTemplateQId)", p);
            RunForKey(e, "INSERT INTO tPA_LinkCalendarAppointment (anCalendarQId, anAppointmentQId) VALUES (@nCalendarQId, @nAppointmentQId)", p);
            RunForKey(e, "INSERT INTO tPA_LinkCalendarUser (anCalendarQId, acType, anUserID) VALUES (@nCalendarQId, 'A', @nVetId)", p);
        }
        else
        {
            p["@nCalendarQId"] = p["@nQId"];
            RunForKey(e, $"UPDATE tPA_Calendar SET {calendar} WHERE anQId = @nQId", p);
            if (ChangedRows(e) == 0) { a["@cerror"].Value = $"Appointment {p["@nQId"]} does not exist."; return; }
            RunForKey(e, "UPDATE tVT_VetAppointment SET acSubject = @cSubject WHERE anQID IN (SELECT anAppointmentQId FROM tPA_LinkCalendarAppointment WHERE anCalendarQId = @nQId)", p);
        }
        a["@ncalendarqid"].Value = p["@nCalendarQId"];
    }
}
