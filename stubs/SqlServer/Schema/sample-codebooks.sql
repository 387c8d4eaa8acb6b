-- Sample codebook, item, stock and price rows for a person trying the site (scripts/run.sh start): the items are
-- in the sample vet's warehouse CAR01 and his department CLINIC has a contract price (sample-owners.sql).
INSERT INTO tHE_SetPayMet (acPayMethod, acName, acFiscalGroup) VALUES ('G', 'Cash', 'G'), ('K', 'Card', 'K'), ('T', 'Bank transfer', 'T');
INSERT INTO tHE_SetTaxType (acVATCode, acName, acActive, anVAT) VALUES ('A', 'General rate', 'T', 22), ('B', 'Reduced rate', 'T', 9.5);
INSERT INTO tHE_SetMunicipality (acMunicipCode, acName) VALUES ('061', 'Ljubljana'), ('070', 'Maribor');
INSERT INTO tHE_SetMunicipalityCity (acPost, acName, acMunicipCode) VALUES ('1000', 'Ljubljana', '061'), ('2000', 'Maribor', '070');
INSERT INTO tVT_AnimalType (anTypeID, acName, abIsActive) VALUES (1, 'Cattle', 1), (2, 'Dog', 1);
INSERT INTO tVT_AnimalCategory (anTypeID, anCategoryID, acName, abShowWaitingPeriod, anDataFormType, acPracticeType) VALUES (1, 1, 'Cow', 1, 1, 'L'), (2, 1, 'Dog', 0, 2, 'S');
INSERT INTO tVT_AnimalBreed (anTypeID, anCategoryID, anBreedID, acName) VALUES (1, 1, 1, 'Holstein'), (2, 1, 1, 'Labrador retriever');
INSERT INTO tVT_WaiteNote (anID, acName, acNote, abIsActive) VALUES (1, 'Milk', 'Do not deliver milk during the waiting period.', 1);
INSERT INTO tVT_Anamnesis (anId, acName, acNote) VALUES (1, 'Loss of appetite', 'Eats less since yesterday.');
INSERT INTO tVT_Diagnosis (anId, acName, acNote) VALUES (1, 'Mastitis', 'Inflammation of the udder.');
INSERT INTO tVT_ClinicalExaminationNotes (anID, acName, acNote, abIsActive) VALUES (1, 'Temperature', 'Rectal temperature measured.', 1);
INSERT INTO tVT_Guidelines (anID, acName, acNote) VALUES (1, 'Rest', 'Keep the animal in the stable for three days.');
INSERT INTO tHE_SetItemType (acSetOfItem, acType, acName) VALUES ('100', 'B', 'Medicines'), ('300', 'S', 'Services');
INSERT INTO tHE_SetItem (acIdent, acName, acSetOfItem, acClassif, acUm, anSalePrice, anDiscount, anRetailPrice, acVatCode) VALUES
    ('MED001', 'Antibiotic 100 ml', '100', 'MED', 'KOS', 12.5, 0, 15.25, 'A'),
    ('SRV001', 'Clinical examination', '300', 'SRV', 'KOS', 20, 10, 24.4, 'A'),
    ('VAC-RABIES', 'Rabies vaccine', '100', 'VAC', 'KOS', 20, 0, 24.4, 'A');
INSERT INTO tHE_Stock (acWarehouse, acIdent, anStock) VALUES ('CAR01', 'MED001', 8), ('CAR01', 'VAC-RABIES', 20);
INSERT INTO tHE_StockSerialNo (acWarehouse, acIdent, acSerialNo, acFree, anStock, anSeqNo, adDateDue) VALUES ('CAR01', 'MED001', 'LOT-2301', 'T', 8, 1, '2027-06-30');
INSERT INTO tHE_SetProdSt (acIdent, anNo, acIdentChild, anQty, acUM, acName, acType) VALUES ('SRV001', 1, 'MED001', 1, 'KOS', 'Antibiotic 100 ml', 'B');
INSERT INTO tVT_SetItemVET (anItemQId, abTransferWaitTime, anWaitingMilkDays, anWaitingMeatDays, anWaitingOrgansDays) VALUES (1, 1, 5, 28, 28);
INSERT INTO tHE_ContractPrice (acSubject, acIdent, acInvoInOut, adDateStart, anPrice, anRebate, anRebate2, anRebate3, anSalePrice) VALUES ('CLINIC', 'MED001', 'I', '2020-01-01', 11, 5, 0, 0, 12.5);
INSERT INTO tVT_LinkItemToVet (acType, acClassif, acNote) VALUES ('V', 'MED', 'Medicines a vet may dispense');
