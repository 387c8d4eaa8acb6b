-- Sample rows for a person trying the site (scripts/run.sh start): one treatment of one cow with a billed line,
-- its state and vaccination, and a vaccination type.
INSERT INTO tVT_TreatmentHead (acKey, acDocType, adDate, acSubject, acWarehouse, acNote, anForPay) VALUES ('2400000000001', '0300', '2024-05-06 10:00:00', 'Sample farm', 'Car', 'Sample treatment', 24.4);
INSERT INTO tVT_TreatmentAnimal (acKey, anNo, acAnimalID, acName) VALUES ('2400000000001', 1, 'SI000000000001', 'Daisy');
INSERT INTO tVT_TreatmentAnimalBilling (acKey, anNo, anSubNo, acIdent, acName, anQty, anPrice, anSalePrice, acVatCode, anForPay, acUm) VALUES ('2400000000001', 1, 1, 'VAC-RABIES', 'Rabies vaccine', 1, 20, 24.4, 'S', 24.4, 'PCS');
INSERT INTO tVT_TreatmentAnimalState (acKey, anNo, acDiagnosis, anStatusTemperature) VALUES ('2400000000001', 1, 'Healthy', 38.6);
INSERT INTO tVT_TreatmentAnimalVaccination (acKey, anNo, adDate, acVacID, acVacIdent, anQty, anPeriod, acPeriodType) VALUES ('2400000000001', 1, '2024-05-06 10:00:00', 'RABIES', 'VAC-RABIES', 1, 12, 'M');
INSERT INTO tVT_VaccinationType (acVacID, acName, acVacIdent, abIsActive, abIsDefault, abExport, anPeriod, anQty, acPeriodType) VALUES ('RABIES', 'Rabies', 'VAC-RABIES', 1, 1, 0, 12, 1, 'M');
