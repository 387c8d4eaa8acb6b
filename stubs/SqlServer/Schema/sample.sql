-- Sample rows for a person trying the site (scripts/run.sh start); the tests seed their own.
INSERT INTO tPA_SysParamSys (acSerialNo, acRegUser, anBuildNo, acLocalization) VALUES ('123456', 'Sample practice', 20500, 'SI');
INSERT INTO tHE_SetCountry (acCountry, acCurrency) VALUES ('SI', 'EUR');
INSERT INTO tHE_SetCountry (acCountry, acCurrency) VALUES ('HR', 'EUR');
INSERT INTO tHE_SetCountry (acCountry, acCurrency) VALUES ('RS', 'RSD');
