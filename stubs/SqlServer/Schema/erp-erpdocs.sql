-- Stand-in for Microsoft SQL Server: the ERP objects of prescriptions, documents and certificates, document texts,
-- insemination reference data and the report (GDPR) log (only the columns the web app uses).
CREATE TABLE [dbo].[tVT_AnimalsPrescription] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acAnimalID] [varchar](20) NULL,
    [acKey] [varchar](50) NOT NULL,
    [adDate] [datetime] NULL,
    [acPrescription] [varchar](max) NULL,
    [anPrescriptionNo] [int] NULL,
    [anYear] [int] NULL,
    [acPrescriptionNo] [varchar](30) NULL,
    [acStatement] [varchar](max) NULL,
    [adTimeIns] [datetime] NULL,
    [anUserIns] [int] NULL,
    [adTimeChg] [datetime] NULL,
    [anUserChg] [int] NULL,
    [acMedicineName] [varchar](255) NULL,
    [acLabel] [varchar](255) NULL,
    [acIssuingOrder] [varchar](255) NULL,
    [acUserResp] [varchar](255) NULL,
    [anWaitingPeriodDays] [int] NULL
)
GO
CREATE TABLE [dbo].[tVT_PrescriptionMedicines] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acMedicineName] [varchar](255) NOT NULL,
    [acIssuingOrder] [varchar](255) NULL,
    [acLabel] [varchar](255) NULL,
    [acPrescription] [varchar](max) NULL,
    [abIsActive] [bit] NOT NULL DEFAULT (1),
    [adTimeIns] [datetime] NULL,
    [anUserIns] [int] NULL,
    [adTimeChg] [datetime] NULL,
    [anUserChg] [int] NULL
)
GO
CREATE TABLE [dbo].[tPA_SetDocType] (
    [acDocType] [char](4) NOT NULL,
    [acName] [varchar](100) NULL,
    [acType] [char](1) NULL,
    [acSetOf] [char](1) NULL,
    [acIsInternalMovmnt] [char](1) NULL,
    [acIsDoc] [char](1) NULL,
    [acDocTypeCashReg] [char](4) NULL,
    [acWorkPlace] [varchar](20) NULL
)
GO
CREATE TABLE [dbo].[tHE_SetDocText] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acName] [varchar](100) NULL,
    [acDesc] [varchar](255) NULL,
    [acStatement] [varchar](max) NULL,
    [acActive] [char](1) NULL,
    [acEDocument] [char](1) NULL,
    [adTimeIns] [datetime] NOT NULL DEFAULT (getdate()),
    [anUserIns] [int] NOT NULL DEFAULT (0),
    [adTimeChg] [datetime] NULL,
    [anUserChg] [int] NULL
)
GO
CREATE TABLE [dbo].[tPA_Certificates] (
    [anQID] [int] IDENTITY(1,1) NOT NULL,
    [anGroupSub] [int] NULL,
    [acLabel] [varchar](100) NULL,
    [acCertificate] [varbinary](max) NULL,
    [acNote] [varchar](255) NULL,
    [acIssuerName] [varchar](255) NULL,
    [acState] [varchar](30) NULL,
    [acSerialNumber] [varchar](100) NULL
)
GO
CREATE FUNCTION [dbo].[fPA_BinaryToBase64](@bin varbinary(max)) RETURNS varchar(max) AS
BEGIN
    RETURN (SELECT @bin FOR XML PATH(''))
END
GO
-- vVT_BullName and vVT_PigName are views in the ERP; here they hold their rows themselves.
CREATE TABLE [dbo].[vVT_BullName] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acName] [varchar](50) NULL,
    [acIdent] [varchar](16) NULL,
    [acBullID] [varchar](20) NULL,
    [acBullSemSerNo] [varchar](30) NULL,
    [acBullBreed] [varchar](50) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[vVT_PigName] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acName] [varchar](50) NULL,
    [acIdent] [varchar](16) NULL,
    [acBullID] [varchar](20) NULL,
    [acBullSemSerNo] [varchar](30) NULL,
    [acBullBreed] [varchar](50) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_BullSemenSerialno] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acIdent] [varchar](16) NOT NULL,
    [acBullSemSerNo] [varchar](30) NOT NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tPA_ReportLog] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [adTime] [datetime] NULL,
    [anUserId] [int] NULL,
    [acParameters] [varchar](max) NULL,
    [acType] [varchar](50) NULL,
    [acObjectName] [varchar](255) NULL,
    [acQIds] [varchar](max) NULL,
    [acHostName] [varchar](255) NULL
)
GO
