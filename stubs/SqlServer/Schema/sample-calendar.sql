-- Sample rows for a person trying the site (scripts/run.sh start): calendar task templates, fiscal counters, co-financing.
INSERT INTO tPA_CalendarTaskTemplate (acName, anDeptQid, anTime, anWorkFlowID, acNote, abUrgentTask) VALUES ('Farm visit', 0, 120, 0, 'Herd health check', 0);
INSERT INTO tPA_CalendarTaskTemplate (acName, anDeptQid, anTime, anWorkFlowID, acNote, abUrgentTask) VALUES ('Emergency call', 0, 60, 0, NULL, 1);
INSERT INTO tPA_CalendarTaskTemplate (acName, anDeptQid, anTime, anWorkFlowID, acNote, abUrgentTask) VALUES ('Vaccination', 0, 30, 0, 'Rabies and annual boosters', 0);
INSERT INTO tPA_SetFiscalCounter (anYear, anType, anStartFrom, adTimeIns, anUserIns) VALUES (2025, 1, 1, GETDATE(), 1);
INSERT INTO tPA_SetFiscalCounter (anYear, anType, anStartFrom, adTimeIns, anUserIns) VALUES (2026, 1, 1, GETDATE(), 1);
INSERT INTO tVT_SubjectCoFinancing (anSubjectQId, anIdentQId, anPercent, anValue, adValidFrom, adValidTo, abActive, adTimeIns, anUserIns, adTimeChg, anUserChg, acName)
    VALUES (1, 1, 50, 0, '2025-01-01', '2026-12-31', 1, GETDATE(), 1, GETDATE(), 1, 'Municipal rabies vaccination');
INSERT INTO tVT_SubjectCoFinancing (anSubjectQId, anIdentQId, anPercent, anValue, adValidFrom, adValidTo, abActive, adTimeIns, anUserIns, adTimeChg, anUserChg, acName)
    VALUES (1, 2, NULL, 15, '2025-01-01', NULL, 1, GETDATE(), 1, GETDATE(), 1, 'Insurance share per visit');
-- The vet's calendar: an appointment with owner 1001 tomorrow at 9:00 (a calf) and a farm visit the day after.
INSERT INTO tVT_VetAppointment (acSubject) VALUES ('1001');
INSERT INTO tPA_Calendar (adDate, adDateStart, adDateEnd, acNote, acStatus, acTitle)
    VALUES (DATEADD(hour, 33, CAST(CAST(GETDATE() AS date) AS datetime)), DATEADD(hour, 33, CAST(CAST(GETDATE() AS date) AS datetime)),
            DATEADD(minute, 2010, CAST(CAST(GETDATE() AS date) AS datetime)), 'Calf with a cough', '0', 'Appointment');
INSERT INTO tPA_LinkCalendarAppointment (anCalendarQId, anAppointmentQId) SELECT (SELECT max(anQId) FROM tPA_Calendar), (SELECT max(anQID) FROM tVT_VetAppointment);
INSERT INTO tPA_LinkCalendarUser (anCalendarQId, acType, anUserID) SELECT (SELECT max(anQId) FROM tPA_Calendar), 'A', anUserId FROM tPA_User;
INSERT INTO tPA_LinkCalendarAnimals (anCalendarQId, anAnimalQId, adTimeIns, anUserIns, adTimeChg, anUserChg) SELECT max(anQId), 1, GETDATE(), 1, GETDATE(), 1 FROM tPA_Calendar;
INSERT INTO tPA_Calendar (adDate, adDateStart, adDateEnd, acNote, acStatus, acTitle, anTaskTemplateQId)
    VALUES (DATEADD(day, 2, CAST(CAST(GETDATE() AS date) AS datetime)), DATEADD(hour, 56, CAST(CAST(GETDATE() AS date) AS datetime)),
            DATEADD(hour, 58, CAST(CAST(GETDATE() AS date) AS datetime)), 'Herd health check', '0', 'Farm visit', 1);
INSERT INTO tPA_LinkCalendarUser (anCalendarQId, acType, anUserID) SELECT (SELECT max(anQId) FROM tPA_Calendar), 'A', anUserId FROM tPA_User;
