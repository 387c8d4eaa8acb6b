-- Sample rows for a person trying the site (scripts/run.sh start): prescriptions, medicines, document types and texts,
-- a certificate, insemination reference data.
INSERT INTO tVT_PrescriptionMedicines (acMedicineName, acIssuingOrder, acLabel, acPrescription, abIsActive, adTimeIns, anUserIns, adTimeChg, anUserChg)
VALUES ('Amoxicillin 500 mg', 'Rp', 'twice a day', 'Amoxicillin 500 mg, 10 tablets', 1, GETDATE(), 1, GETDATE(), 1),
       ('Meloxicam 1.5 mg/ml', 'Rp', 'once a day', 'Meloxicam oral suspension, 10 ml', 1, GETDATE(), 1, GETDATE(), 1),
       ('Penicillin G', 'Rp', 'i.m.', 'Penicillin G 1,000,000 IU', 0, GETDATE(), 1, GETDATE(), 1);
INSERT INTO tVT_AnimalsPrescription (acAnimalID, acKey, adDate, acPrescription, anPrescriptionNo, anYear, acPrescriptionNo, adTimeIns, anUserIns, adTimeChg, anUserChg, acMedicineName, acLabel, acIssuingOrder, acUserResp, anWaitingPeriodDays)
VALUES ('SI123456789', 'RX-SAMPLE-1', GETDATE(), 'Amoxicillin 500 mg, 10 tablets', 1, 2024, '1/2024', GETDATE(), 1, GETDATE(), 1, 'Amoxicillin 500 mg', 'twice a day', 'Rp', 'vet', 5);
-- The sample device (sample-owners.sql) uses 3000-3300; the 3x10 types are still free for another device.
INSERT INTO tPA_SetDocType (acDocType, acName, acType, acSetOf, acIsInternalMovmnt, acIsDoc, acDocTypeCashReg)
VALUES ('3000', 'Mobile invoice', 'M', 'F', 'F', 'T', '3300'), ('3010', 'Mobile invoice 2', 'M', 'F', 'F', 'T', '3310'),
       ('3100', 'Issue from the car', 'I', 'F', 'T', 'F', NULL), ('3110', 'Issue from the car 2', 'I', 'F', 'T', 'F', NULL),
       ('3200', 'Treatment', 'V', 'T', 'F', 'T', NULL), ('3210', 'Treatment 2', 'V', 'T', 'F', 'T', NULL),
       ('3300', 'Cash register receipt', 'P', 'B', 'F', 'T', NULL), ('3310', 'Cash register receipt 2', 'P', 'B', 'F', 'T', NULL);
INSERT INTO tHE_SetDocText (acName, acDesc, acStatement, acActive, acEDocument, anUserIns)
VALUES ('Invoice footer', 'Printed under each invoice', 'Thank you for your visit.', 'T', 'F', 1);
INSERT INTO tPA_Certificates (anGroupSub, acLabel, acCertificate, acNote, acIssuerName, acState, acSerialNumber)
VALUES (102, 'Fiscal certificate', 0x3082010A0282010100, 'sample', 'Sample CA', 'valid', '0A1B2C');
INSERT INTO vVT_BullName (acName, acIdent, acBullID, acBullSemSerNo, acBullBreed) VALUES ('Sample bull', 'SEM-001', 'SI-B-001', 'S-001', 'Simmental');
INSERT INTO vVT_PigName (acName, acIdent, acBullID, acBullSemSerNo, acBullBreed) VALUES ('Sample boar', 'SEM-101', 'SI-P-101', 'P-101', 'Landrace');
INSERT INTO tVT_BullSemenSerialno (acIdent, acBullSemSerNo) VALUES ('SEM-001', 'S-001'), ('SEM-001', 'S-002');
