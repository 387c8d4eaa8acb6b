-- Stand-in for Microsoft SQL Server: the ERP's treatment tables (issue 9), with the columns the treatment jobs
-- write and read (src/Repository/General, InvoiceRepository, ParasitologicalExaminationRepository).
-- A treatment is keyed by acKey, its animals by (acKey, anNo), the animals' parts by (acKey, anNo[, anSubNo]);
-- adTimeChg is the change time the offline routes sync on.
CREATE TABLE [dbo].[tVT_TreatmentHead] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL PRIMARY KEY,
    [acDocType] [char](4) NULL,
    [adDate] [datetime] NULL,
    [acSubject] [char](30) NULL,
    [acVerifyStatus] [char](1) NULL,
    [acVerifiedPrices] [char](1) NULL,
    [acWarehouse] [char](30) NULL,
    [anUserResp] [int] NULL,
    [anUserSupervising] [int] NULL,
    [acNote] [varchar](max) NULL,
    [anTreatmentType] [int] NULL,
    [anForPay] [money] NULL,
    [anVat] [money] NULL,
    [anValue] [money] NULL,
    [anRebate] [money] NULL,
    [anVatBase] [money] NULL,
    [anInsuranceCover] [float] NULL,
    [abIsPayerPrsn3] [bit] NULL,
    [acPrsn3] [char](30) NULL,
    [acCostDrv] [char](16) NULL,
    [acDepartment] [varchar](30) NULL,
    [abIsStorno] [bit] NULL,
    [acCurrency] [char](3) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimal] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [acAnimalID] [varchar](20) NULL,
    [acName] [varchar](50) NULL,
    [acBillingType] [char](1) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimalBilling] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [anSubNo] [int] NOT NULL,
    [acIdent] [varchar](16) NOT NULL,
    [acName] [varchar](80) NULL,
    [anQty] [float] NULL,
    [anPrice] [decimal](19, 6) NULL,
    [anRebate] [float] NULL,
    [acVatCode] [char](2) NULL,
    [anVat] [float] NULL,
    [anVatBase] [float] NULL,
    [anVatAmount] [float] NULL,
    [anForPay] [float] NULL,
    [anValue] [float] NULL,
    [anRebateValue] [float] NULL,
    [anInsuranceValue] [float] NULL,
    [anSalePrice] [decimal](19, 6) NULL,
    [acUm] [char](3) NULL,
    [anPack] [int] NULL,
    [acCostDrv] [char](16) NULL,
    [acDept] [varchar](30) NULL,
    [adIdentDateTime] [datetime] NULL,
    [abMedicineIPV] [bit] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimalBillingPack] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [anSubNo] [int] NOT NULL,
    [acIdent] [varchar](16) NOT NULL,
    [acName] [varchar](80) NULL,
    [anQty] [float] NULL,
    [anPrice] [decimal](19, 6) NULL,
    [anRebate] [float] NULL,
    [acVatCode] [char](2) NULL,
    [anVat] [float] NULL,
    [anVatBase] [float] NULL,
    [anVatAmount] [float] NULL,
    [anForPay] [float] NULL,
    [anValue] [float] NULL,
    [anRebateValue] [float] NULL,
    [anInsuranceValue] [float] NULL,
    [anSalePrice] [decimal](19, 6) NULL,
    [acUm] [char](3) NULL,
    [anPack] [int] NULL,
    [acCostDrv] [char](16) NULL,
    [acDept] [varchar](30) NULL,
    [adIdentDateTime] [datetime] NULL,
    [abMedicineIPV] [bit] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimalBillingSerialNo] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [anSubNo] [int] NOT NULL,
    [acType] [char](1) NULL,
    [acIdent] [varchar](16) NULL,
    [acSerialNo] [varchar](100) NOT NULL,
    [anQty] [decimal](19, 6) NULL,
    [adDateDue] [datetime] NULL,
    [anPack] [int] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimalState] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [anStateSubNo] [int] NULL,
    [adStateDateTime] [datetime] NULL,
    [acAnamnesis] [varchar](8000) NULL,
    [acDiagnosis] [varchar](8000) NULL,
    [acGuidelines] [varchar](8000) NULL,
    [acClinicalExaminationNotes] [varchar](8000) NULL,
    [acStatusNote] [varchar](8000) NULL,
    [anStatusTemperature] [float] NULL,
    [anStatusPulse] [float] NULL,
    [anStatusBreath] [float] NULL,
    [anStatusWeight] [float] NULL,
    [anWaitingMilkDays] [float] NULL,
    [anWaitingMeatDays] [float] NULL,
    [anWaitingOrgansDays] [float] NULL,
    [anWaitingEggsDays] [float] NULL,
    [anWaitingHoneyDays] [float] NULL,
    [anWaitingAddDays] [int] NULL,
    [adWaitingMilk] [datetime] NULL,
    [adWaitingMeat] [datetime] NULL,
    [adWaitingOrgans] [datetime] NULL,
    [adWaitingEggs] [datetime] NULL,
    [adWaitingHoney] [datetime] NULL,
    [acWaitingNote] [varchar](8000) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimalInsemination] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [anInsemCertNum] [int] NULL,
    [acInsemGMid] [varchar](30) NULL,
    [acInsemCowCalf] [char](1) NULL,
    [acInsemIsBullMother] [char](1) NULL,
    [acInsemRepNum] [varchar](20) NULL,
    [acInsemBullName] [varchar](50) NULL,
    [acInsemBullID] [varchar](20) NULL,
    [acInsemSemSerNo] [varchar](30) NULL,
    [anInsemInseminatorID] [int] NULL,
    [anInsemRutHours] [int] NULL,
    [acInsemRutType] [char](1) NULL,
    [acInsemFertDisturb] [char](2) NULL,
    [adInsemCalvingDate] [datetime] NULL,
    [acInsemCalvingCourse] [char](1) NULL,
    [anInsemCalvNum] [int] NULL,
    [acInsemCalvSex] [char](1) NULL,
    [acInsemAbortus] [char](2) NULL,
    [acInsemCalvDestiny] [char](1) NULL,
    [anBillNo] [int] NULL,
    [anPack] [int] NULL,
    [anDataFormType] [int] NULL,
    [anInsemCalvMale] [int] NULL,
    [anInsemCalvFemale] [int] NULL,
    [anInsemCalvUnknown] [int] NULL,
    [anInsemCalvWeak] [int] NULL,
    [anInsemCalvDead] [int] NULL,
    [anInsemCalvNormal] [int] NULL,
    [anInsemCalvSpacek] [int] NULL,
    [acCustomBullData] [char](1) NULL,
    [acInsemPrefix] [varchar](10) NULL,
    [acInsemNote] [varchar](max) NULL,
    [acInsemInseminatorName] [varchar](100) NULL,
    [anUserInsemInseminatorID] [int] NULL,
    [acInsemBullBreed] [varchar](50) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimalRptInsemination] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [anRptInsemCertNum] [int] NULL,
    [anRptInsemInsemNo] [int] NULL,
    [anRptInsemCertNumFirst] [int] NULL,
    [anRptInsemInseminatorID] [int] NULL,
    [acRptInsemGMId] [varchar](30) NULL,
    [acRptInsemBullName] [varchar](50) NULL,
    [acRptInsemBullID] [varchar](20) NULL,
    [acRptInsemRepNum] [varchar](20) NULL,
    [acRptInsemSemSerNo] [varchar](30) NULL,
    [acRptInsemPregnancy] [char](1) NULL,
    [acRptInsemFertDisturb] [char](2) NULL,
    [acRptInsemTreatment] [char](2) NULL,
    [anBillNo] [int] NULL,
    [anPack] [int] NULL,
    [anDataFormType] [int] NULL,
    [acCustomBullData] [char](1) NULL,
    [acRptInsemPrefix] [varchar](10) NULL,
    [acRptInsemNote] [varchar](max) NULL,
    [acRptInsemInseminatorName] [varchar](100) NULL,
    [acRptInsemBullBreed] [varchar](50) NULL,
    [anRptUserInsemInseminatorID] [int] NULL,
    [adRptInsemDateFirst] [datetime] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimalVaccination] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [adDate] [datetime] NULL,
    [anPeriod] [int] NULL,
    [acVacID] [varchar](20) NULL,
    [acVacIdent] [varchar](16) NULL,
    [anQty] [float] NULL,
    [anBillNo] [int] NULL,
    [acPeriodType] [char](1) NULL,
    [adNextVaccDate] [datetime] NULL,
    [anPack] [int] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
-- acVatCode and acServiceTypeInsuranceSubject1, read unqualified next to this table, are tHE_SetItem's (issue 7).
CREATE TABLE [dbo].[tVT_TreatmentInsurance] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [acInsurance] [varchar](30) NULL,
    [acInsuranceNo] [varchar](30) NULL,
    [anParticipationPerc] [decimal](19, 6) NULL,
    [acInsuranceIdent] [varchar](16) NULL,
    [adValidFrom] [datetime] NULL,
    [adValidTo] [datetime] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_TreatmentAnimalParasitExam] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [adTimeIns] [datetime] NULL DEFAULT (getdate()),
    [anUserIns] [int] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate()),
    [anUserChg] [int] NULL,
    [acTakenBy] [varchar](100) NULL,
    [anNoOfCattleUnder6m] [int] NULL,
    [anNoOfCattleOver6m] [int] NULL,
    [anNoOfSmallCattle] [int] NULL,
    [acAnimalsOther] [varchar](255) NULL,
    [acAdditionalRequirements] [varchar](255) NULL,
    [acSampleReceivedBy] [varchar](100) NULL,
    [acSampleReceivedDate] [datetime] NULL,
    [adSampleTakenDate] [datetime] NULL,
    [acFasiolaHepaticaS] [varchar](10) NULL, [acFasiolaHepaticaF] [varchar](10) NULL, [acFasiolaHepaticaDesc] [varchar](255) NULL,
    [acParamphistomumS] [varchar](10) NULL, [acParamphistomumF] [varchar](10) NULL, [acParamphistomumDesc] [varchar](255) NULL,
    [acDicrocoeliumDendriticumS] [varchar](10) NULL, [acDicrocoeliumDendriticumF] [varchar](10) NULL, [acDicrocoeliumDendriticumDesc] [varchar](255) NULL,
    [acMonieziaS] [varchar](10) NULL, [acMonieziaF] [varchar](10) NULL, [acMonieziaDesc] [varchar](255) NULL,
    [acStrongylidaS] [varchar](10) NULL, [acStrongylidaF] [varchar](10) NULL, [acStrongylidaDesc] [varchar](255) NULL,
    [acNematodirusS] [varchar](10) NULL, [acNematodirusF] [varchar](10) NULL, [acNematodirusDesc] [varchar](255) NULL,
    [acDictyocaulidaeS] [varchar](10) NULL, [acDictyocaulidaeF] [varchar](10) NULL, [acDictyocaulidaeDesc] [varchar](255) NULL,
    [acStrongyloidesPapillosusS] [varchar](10) NULL, [acStrongyloidesPapillosusF] [varchar](10) NULL, [acStrongyloidesPapillosusDesc] [varchar](255) NULL,
    [acNeoascarisVitulorumS] [varchar](10) NULL, [acNeoascarisVitulorumF] [varchar](10) NULL, [acNeoascarisVitulorumDesc] [varchar](255) NULL,
    [acEimeriaSppS] [varchar](10) NULL, [acEimeriaSppF] [varchar](10) NULL, [acEimeriaSppDesc] [varchar](255) NULL,
    [acTrichuriSpS] [varchar](10) NULL, [acTrichuriSpF] [varchar](10) NULL, [acTrichuriSpDesc] [varchar](255) NULL,
    [acCapillariaSpS] [varchar](10) NULL, [acCapillariaSpF] [varchar](10) NULL, [acCapillariaSpDesc] [varchar](255) NULL,
    [acTreatmentNeeded] [varchar](255) NULL,
    [acNote] [varchar](max) NULL,
    [acExamenedBy] [varchar](100) NULL
)
GO
-- The signature a treatment was signed with (the treatment head's acSignature); the invoices area makes the same
-- tPA_Signature for cash registers, so it is made here only when no schema file before this one has made it.
IF OBJECT_ID('tPA_Signature') IS NULL
CREATE TABLE [dbo].[tPA_Signature] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acSignature] [varbinary](max) NULL
)
GO
CREATE TABLE [dbo].[tPA_LinkTreatmentSignature] (
    [anTreatmentID] [int] NOT NULL,
    [anSignatureID] [int] NOT NULL
)
GO
-- The vaccination type codebook (J10): the vaccine, its item and its revaccination period.
CREATE TABLE [dbo].[tVT_VaccinationType] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acVacID] [varchar](20) NOT NULL,
    [acName] [varchar](80) NULL,
    [acVacIdent] [varchar](16) NULL,
    [abIsActive] [bit] NULL,
    [abIsDefault] [bit] NULL,
    [abExport] [bit] NULL,
    [anPeriod] [int] NULL,
    [anQty] [int] NULL,
    [acPeriodType] [char](1) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
