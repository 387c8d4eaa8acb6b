-- Sample rows for a person trying the owner and vet routes (scripts/run.sh start): the vet's settings, one registered
-- device (uuid sample-device), a few owners with a GMID, cost drivers and places; the tests seed their own.
UPDATE tPA_User SET acWorker = 'Dr. Ana Kos', acDept = 'CLINIC', acCostDrvVet = 'VET01', acMobileInvWarehouse = 'CAR01',
       acVetWarehouseTransfer = 'MAIN', acVetDocTypeTransfer = '1500',
       acEmailBody = '{\rtf1\ansi Dear client,\par please find your {\b invoice} attached.\par}',
       anVetInsemGONumFrom = 1000, anVetInsemGONumTo = 1999, anVetRptInsemGONumFrom = 5000, anVetRptInsemGONumTo = 5999;
INSERT INTO tVT_LinkMobileDevices (acDeviceID, acDeviceName, acDocTypeMobileInv, acDocTypeIssue, acDocTypeTreatment, acCashDocType, acIdCode, anUserIns)
SELECT 'sample-device', 'Sample tablet', '3000', '3100', '3200', '3300', 'T1', anUserId FROM tPA_User;
INSERT INTO tHE_SetSubj (acSubject, acName, acSurname, acAddress, acPost, acCountry, acCurrency, acPhone, acActive, acNaturalPerson, acBuyer) VALUES
    ('1001', 'Janez', 'Novak', 'Glavna 1', '1000', 'SI', 'EUR', '041 111 111', 'T', 'T', 'T'),
    ('1002', 'Maja', 'Horvat', 'Polje 12', '2000', 'SI', 'EUR', '041 222 222', 'T', 'T', 'T'),
    ('1003', 'Farm Hribar', NULL, 'Breg 3', '4000', 'SI', 'EUR', NULL, 'T', 'F', 'T'),
    ('CLINIC', 'Clinic', NULL, NULL, '1000', 'SI', 'EUR', NULL, 'T', 'F', 'F');
INSERT INTO tVT_AnimalOwnerGmid (acSubject, acGmid, acAddress, acPost, acActive) VALUES ('1003', 'SI100300001', 'Breg 3', '4000', 'T');
INSERT INTO tHE_SetCostDrv (acCostDrv, acName, acDept, acActive) VALUES ('VET01', 'Field work', 'CLINIC', 'T'), ('VET02', 'Clinic work', 'CLINIC', 'T'), ('OLD', 'Closed project', 'CLINIC', 'F');
INSERT INTO tVT_Places (acRegionCode, acMunicipCode, acPlaceCode, acName) VALUES ('04', '061', '0001', 'Ljubljana'), ('03', '070', '0002', 'Maribor');
