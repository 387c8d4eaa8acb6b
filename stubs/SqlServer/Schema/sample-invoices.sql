-- Sample rows for a person trying the site (scripts/run.sh start): two invoices of the sample device's invoice type 3000
-- (one fiscalised, paid by a cash-register receipt of type 3300 and closed by a Z report; one open), a business premise.
INSERT INTO tHE_SetPrimCurrency (adDateValid, acCurrency) VALUES ('2000-01-01', 'EUR');
INSERT INTO tHE_Move (acKey, acDocType, adDate, acReceiver, acPayMethod, acDept, adDateVAT, anForPay, anVAT, anValue, anDiscount, anClerk,
                      acIssuer, acCurrency, adDateTimePrint, acFiscStatus, anRoundItem, anRoundValueOC)
SELECT '2630000000001', '3000', GETDATE(), '1001', 'G', 'CLINIC', GETDATE(), 39.65, 7.15, 32.5, 0, anUserId, 'CLINIC', 'EUR', GETDATE(), '4', 0.01, 0.01 FROM tPA_User
UNION ALL
SELECT '2630000000002', '3000', GETDATE(), '1002', 'K', 'CLINIC', GETDATE(), 24.4, 4.4, 20, 0, anUserId, 'CLINIC', 'EUR', GETDATE(), '3', 0.01, 0.01 FROM tPA_User;
INSERT INTO tHE_MoveItem (acKey, anNo, anLnkNo, acIdent, acName, anQty, acUM, anPrice, anRTPrice, anRebate, acVATCode, anVAT, anPVForPay, anPVVATBase, anPVVAT, insuranceItem)
VALUES ('2630000000001', 1, 0, 'MED001', 'Antibiotic 100 ml', 1, 'KOS', 12.5, 15.25, 0, 'A', 22, 15.25, 12.5, 2.75, 'F'),
       ('2630000000001', 2, 0, 'SRV001', 'Clinical examination', 1, 'KOS', 20, 24.4, 0, 'A', 22, 24.4, 20, 4.4, 'F'),
       ('2630000000002', 1, 0, 'SRV001', 'Clinical examination', 1, 'KOS', 20, 24.4, 0, 'A', 22, 24.4, 20, 4.4, 'F');
INSERT INTO tHE_MoveCash (acKey, anNo, acPayMethod, anAmount, acCurrency) VALUES ('2630000000001', 1, 'G', 39.65, 'EUR'), ('2630000000002', 1, 'K', 24.4, 'EUR');
INSERT INTO tHE_MoveFiscalisation (acKey, acWorkPlace, anFiscalDevice, anFiscalNumber, acZIK, acJIR, acDocType, acYearInv, adFiscalDate, acFiscalDevice, anFiscVersion)
VALUES ('2630000000001', 'POS1', 1, 1, 'a1b2c3d4e5f60718293a4b5c6d7e8f90', '6f1c2d3e-4a5b-6c7d-8e9f-0a1b2c3d4e5f', '3000', 2026, GETDATE(), '1', 1);
INSERT INTO tHE_MoveFiscalPrints (acKey, adTime, anUserId) SELECT '2630000000001', GETDATE(), anUserId FROM tPA_User;
INSERT INTO tHE_FiscalWorkPlace (acWorkPlace, adStartDate, acDesc, anFiscalDevice, acDocType) VALUES ('POS1', '2024-01-01', 'Clinic reception', '1', '3000');
UPDATE tPA_SetDocType SET acWorkPlace = 'POS1' WHERE acDocType = '3000';
INSERT INTO tHE_CashReg (acKey, acSubject, acDocType, acType, anValue, anPaid, adDate, acNote, acCurrency, anClerk, acDoc1)
SELECT '2633000000001', '1001', '3300', 'P', 39.65, 39.65, GETDATE(), 'Paid at the visit', 'EUR', anUserId, '26ZR300000001' FROM tPA_User;
INSERT INTO tHE_CashRegItem (acKey, acLnkKey, anNo, acName, acPayMethod, anAmount) VALUES ('2633000000001', '2630000000001', 1, 'Cash', 'G', 39.65);
INSERT INTO tHE_LinkMoveMove (acKey, acLnkKey, acType) VALUES ('26ZR300000001', '2630000000001', 'ZR');
