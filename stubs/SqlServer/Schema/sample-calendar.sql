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
