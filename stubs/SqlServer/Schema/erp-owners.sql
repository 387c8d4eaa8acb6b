-- Stand-in for Microsoft SQL Server: the ERP's users (SQL login -> ERP user id, with the vet's own settings), the vet's
-- registered mobile devices and the functions that read them (only the columns the web app uses).
CREATE TABLE [dbo].[tPA_User] (
    [anUserId] [int] IDENTITY(1,1) NOT NULL,
    [acUserId] [varchar](128) NOT NULL,
    [acWorker] [varchar](100) NULL,
    [acDept] [varchar](30) NULL,
    [acCostDrvVet] [varchar](16) NULL,
    [acMobileInvWarehouse] [varchar](30) NULL,
    [acVetWarehouseTransfer] [varchar](30) NULL,
    [acVetDocTypeTransfer] [char](4) NULL,
    [acEmailBody] [varchar](max) NULL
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
           u.acEmailBody, d.acDocTypeTreatment, d.acDocTypeMobileInv, d.acDocTypeIssue, d.acCashDocType, d.acIdCode AS acIDCode,
           CASE WHEN d.anUserDeac IS NULL THEN 1 ELSE 0 END AS abIsDeviceActive, 1 AS abDeviceExists
      FROM tPA_User u
      JOIN tVT_LinkMobileDevices d ON d.anUserIns = u.anUserId
     WHERE u.anUserId = @anUserId AND d.acDeviceID = @acDeviceID
)
GO
