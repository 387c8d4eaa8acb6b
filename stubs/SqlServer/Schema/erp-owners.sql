-- Stand-in for Microsoft SQL Server: the ERP's users (SQL login -> ERP user id, with the vet's own settings), the vet's
-- registered mobile devices and the functions that read them; the subjects (animal owners), their GMIDs, cost drivers
-- and places (only the columns the web app uses).
CREATE TABLE [dbo].[tPA_User] (
    [anUserId] [int] IDENTITY(1,1) NOT NULL,
    [acUserId] [varchar](128) NOT NULL,
    [acWorker] [varchar](100) NULL,
    [acDept] [varchar](30) NULL,
    [acCostDrvVet] [varchar](16) NULL,
    [acMobileInvWarehouse] [varchar](30) NULL,
    [acVetWarehouseTransfer] [varchar](30) NULL,
    [acVetDocTypeTransfer] [char](4) NULL,
    [acEmailBody] [varchar](max) NULL,
    [anVetInsemGONumFrom] [int] NULL,
    [anVetInsemGONumTo] [int] NULL,
    [anVetRptInsemGONumFrom] [int] NULL,
    [anVetRptInsemGONumTo] [int] NULL
)
GO
CREATE VIEW [dbo].[vPA_SysUsersSelect] AS SELECT anUserId, acWorker FROM tPA_User
GO
CREATE FUNCTION [dbo].[fPA_UserGetCurrentUserId]() RETURNS int AS
BEGIN
    RETURN (SELECT anUserId FROM tPA_User WHERE acUserId = SUSER_SNAME())
END
GO
CREATE TABLE [dbo].[tVT_LinkMobileDevices] (
    [acDeviceID] [varchar](100) NOT NULL,
    [acDeviceName] [varchar](100) NULL,
    [acDocTypeMobileInv] [char](4) NULL,
    [acDocTypeIssue] [char](4) NULL,
    [acDocTypeTreatment] [char](4) NULL,
    [acCashDocType] [char](4) NULL,
    [acIdCode] [varchar](30) NULL,
    [anUserDeac] [int] NULL,
    [anUserIns] [int] NULL
)
GO
-- One row per user and registered device: the user's settings with the device's document types; none for an unknown device.
CREATE FUNCTION [dbo].[fVT_GEtMobileData](@anUserId int, @acDeviceID varchar(100)) RETURNS TABLE AS
RETURN (
    SELECT u.anUserId, u.acWorker, u.acDept, u.acCostDrvVet, u.acMobileInvWarehouse, u.acVetWarehouseTransfer, u.acVetDocTypeTransfer,
           u.acEmailBody, u.anVetInsemGONumTo, u.anVetRptInsemGONumTo, d.acDocTypeTreatment, d.acDocTypeMobileInv, d.acDocTypeIssue, d.acCashDocType, d.acIdCode AS acIDCode,
           CASE WHEN d.anUserDeac IS NULL THEN 1 ELSE 0 END AS abIsDeviceActive, 1 AS abDeviceExists
      FROM tPA_User u
      JOIN tVT_LinkMobileDevices d ON d.anUserIns = u.anUserId
     WHERE u.anUserId = @anUserId AND d.acDeviceID = @acDeviceID
)
GO
-- Certificate numbers the clerk has used on inseminations ('I') and repeat inseminations ('R') of his treatments.
CREATE FUNCTION [dbo].[fVT_GEtMobileInsemGOs](@anClerk int, @acDeviceID varchar(100)) RETURNS TABLE AS
RETURN (
    SELECT 'I' AS anType, i.anInsemCertNum
      FROM tVT_TreatmentAnimalInsemination i JOIN tVT_TreatmentHead h ON h.acKey = i.acKey
     WHERE h.anUserResp = @anClerk AND i.anInsemCertNum IS NOT NULL
    UNION ALL
    SELECT 'R' AS anType, r.anRptInsemCertNum AS anInsemCertNum
      FROM tVT_TreatmentAnimalRptInsemination r JOIN tVT_TreatmentHead h ON h.acKey = r.acKey
     WHERE h.anUserResp = @anClerk AND r.anRptInsemCertNum IS NOT NULL
)
GO
-- Subjects: buyers (acBuyer 'T', the animal owners pVT_CreateAnimalOwner writes), departments and other ERP subjects.
CREATE TABLE [dbo].[tHE_SetSubj] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acSubject] [char](30) NOT NULL,
    [acName] [varchar](255) NULL,
    [acSurname] [varchar](255) NULL,
    [acAddress] [varchar](255) NULL,
    [acPost] [varchar](13) NULL,
    [acCountry] [varchar](3) NULL,
    [acCurrency] [char](3) NULL,
    [acMunicipCode] [varchar](10) NULL,
    [acPlaceCode] [varchar](10) NULL,
    [adBDay] [datetime] NULL,
    [acIdentityNo] [varchar](30) NULL,
    [acRSBAInDistriktBuyer] [varchar](30) NULL,
    [acPhone] [varchar](30) NULL,
    [acFax] [varchar](30) NULL,
    [acEmail] [varchar](255) NULL,
    [abMailOptIn] [int] NULL,
    [abPhone1OptIn] [int] NULL,
    [abPhone2OptIn] [int] NULL,
    [acGMID] [varchar](30) NULL,
    [acVATCodePrefix] [varchar](3) NULL,
    [acCode] [varchar](30) NULL,
    [acRegNo] [varchar](30) NULL,
    [acWayOfSale] [char](1) NULL,
    [acPIN] [varchar](30) NULL,
    [acPINCodePrefix] [varchar](3) NULL,
    [acActive] [char](1) NULL,
    [acNaturalPerson] [char](1) NULL,
    [acBuyer] [char](1) NULL,
    [acNote] [varchar](max) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalOwnerGmid] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acSubject] [char](30) NOT NULL,
    [acGmid] [varchar](30) NULL,
    [acAddress] [varchar](255) NULL,
    [acPost] [varchar](13) NULL,
    [acContact] [varchar](255) NULL,
    [acActive] [char](1) NULL,
    [acNote] [varchar](max) NULL,
    [adTimeIns] [datetime] NULL DEFAULT (getdate()),
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_SetCostDrv] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acCostDrv] [varchar](16) NOT NULL,
    [acName] [varchar](80) NULL,
    [acClassif] [varchar](16) NULL,
    [acStatus] [varchar](10) NULL,
    [acDept] [varchar](30) NULL,
    [acSuprCostDrv] [varchar](16) NULL,
    [acActive] [char](1) NULL
)
GO
CREATE VIEW [dbo].[vHE_CostDrvActive] AS
SELECT anQId, acCostDrv, acName, acClassif, acStatus, acDept, acSuprCostDrv FROM tHE_SetCostDrv WHERE acActive = 'T'
GO
CREATE TABLE [dbo].[tVT_Places] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acRegionCode] [varchar](10) NULL,
    [acMunicipCode] [varchar](10) NULL,
    [acPlaceCode] [varchar](10) NOT NULL,
    [acName] [varchar](100) NULL
)
GO
