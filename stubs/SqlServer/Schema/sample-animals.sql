-- Sample animals, specialities and orientations for a person trying the site (scripts/run.sh start).
INSERT INTO tVT_AnimalSpeciality (acSpecialityName, abIsActive) VALUES ('Breeding', 1);
INSERT INTO tVT_AnimalSpeciality (acSpecialityName, abIsActive) VALUES ('Dairy', 1);
INSERT INTO tVT_AnimalTypeOrientation (anDataFormType, acOrientationKey, acOrientation, abIsActive) VALUES (1, 'M', 'Milk', 1);
INSERT INTO tVT_AnimalTypeOrientation (anDataFormType, acOrientationKey, acOrientation, abIsActive) VALUES (1, 'B', 'Beef', 1);
INSERT INTO tVT_Animals (acId, acSubject, acName, acSex, acStatus, adBirthDate, anDataFormType) VALUES ('SI123456789', 'OWNER1', 'Liska', 'F', '1', '2020-04-01', 1);
INSERT INTO tVT_AnimalsCattle (acId, acCattleIsBullMother) VALUES ('SI123456789', 'F');
INSERT INTO tVT_Animals (acId, acSubject, acName, acSex, acStatus, adBirthDate) VALUES ('705100000000001', 'OWNER1', 'Rex', 'M', '1', '2019-06-15');
INSERT INTO tVT_AnimalsDogs (acId, anDogWeight, acDogPassportNum, acDogColour) VALUES ('705100000000001', 31.5, 'SI-P-0001', 'black');
INSERT INTO tVT_Animals (acId, acSubject, acName, acSex, acStatus) VALUES ('705100000000002', 'OWNER1', 'Micka', 'F', '1');
INSERT INTO tVT_AnimalsCats (acId, anCatWeight, acCatPassportNum) VALUES ('705100000000002', 4.2, 'SI-P-0002');
INSERT INTO tVT_AnimalsDeleted (anQId, acId, acSubject, acName) VALUES (1000, 'SI000000001', 'OWNER1', 'Sold heifer');
