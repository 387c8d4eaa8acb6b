-- Stand-in for Microsoft SQL Server: the ERP's codebooks, items, stock, tax and price tables and the clinical
-- codebooks the offline sync reads (only the columns the web app uses; adTimeChg is each row's last change).
CREATE TABLE [dbo].[tHE_SetPayMet] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acPayMethod] [char](3) NOT NULL,
    [acName] [varchar](50) NULL,
    [acFiscalGroup] [varchar](10) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_SetTaxType] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acVATCode] [char](2) NOT NULL,
    [acName] [varchar](50) NULL,
    [acActive] [char](1) NULL,
    [anVAT] [decimal](19, 6) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_SetMunicipality] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acMunicipCode] [varchar](10) NOT NULL,
    [acName] [varchar](100) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_SetMunicipalityCity] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acPost] [varchar](10) NOT NULL,
    [acName] [varchar](100) NULL,
    [acMunicipCode] [varchar](10) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalType] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anTypeID] [int] NOT NULL,
    [acName] [varchar](50) NULL,
    [abIsActive] [int] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalCategory] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anTypeID] [int] NOT NULL,
    [anCategoryID] [int] NOT NULL,
    [acName] [varchar](50) NULL,
    [abShowWaitingPeriod] [int] NULL,
    [anDataFormType] [int] NULL,
    [acPracticeType] [varchar](10) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalBreed] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anTypeID] [int] NOT NULL,
    [anCategoryID] [int] NOT NULL,
    [anBreedID] [int] NOT NULL,
    [acName] [varchar](50) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_WaiteNote] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anID] [int] NOT NULL,
    [acName] [varchar](100) NULL,
    [acNote] [varchar](max) NULL,
    [abIsActive] [int] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_Anamnesis] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anId] [int] NOT NULL,
    [acName] [varchar](100) NULL,
    [acNote] [varchar](max) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_Diagnosis] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anId] [int] NOT NULL,
    [acName] [varchar](100) NULL,
    [acNote] [varchar](max) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_ClinicalExaminationNotes] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anID] [int] NOT NULL,
    [acName] [varchar](100) NULL,
    [acNote] [varchar](max) NULL,
    [abIsActive] [bit] NULL,
    [adTimeIns] [datetime] NULL DEFAULT (getdate()),
    [anUserIns] [int] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate()),
    [anUserChg] [int] NULL
)
GO
CREATE TABLE [dbo].[tVT_Guidelines] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anID] [int] NOT NULL,
    [acName] [varchar](100) NULL,
    [acNote] [varchar](max) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_SetItem] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acIdent] [varchar](16) NOT NULL,
    [acName] [varchar](80) NULL,
    [acSetOfItem] [char](3) NULL,
    [acClassif] [varchar](16) NULL,
    [acClassif2] [varchar](16) NULL,
    [acUm] [char](3) NULL,
    [anSalePrice] [money] NULL,
    [anDiscount] [float] NULL,
    [anRetailPrice] [money] NULL,
    [anMaxRebate] [float] NULL,
    [anWarrenty] [int] NULL,
    [acVatCode] [char](2) NULL,
    [acVATCodeReduced] [char](2) NULL,
    [acServiceTypeInsuranceSubject1] [varchar](10) NULL,
    [acFormula] [varchar](255) NULL,
    [acDescr] [varchar](max) NULL,
    [acCostDrv] [varchar](30) NULL,
    [acDept] [varchar](30) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_Stock] (
    [acWarehouse] [varchar](30) NOT NULL,
    [acIdent] [varchar](16) NOT NULL,
    [anStock] [decimal](19, 6) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_StockSerialNo] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acWarehouse] [varchar](30) NOT NULL,
    [acIdent] [varchar](16) NOT NULL,
    [acSerialNo] [varchar](100) NOT NULL,
    [acFree] [char](1) NULL,
    [anStock] [decimal](19, 6) NULL,
    [anSeqNo] [int] NULL,
    [adDateDue] [datetime] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_SetItemType] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acSetOfItem] [char](3) NOT NULL,
    [acType] [char](1) NULL,
    [acName] [varchar](50) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_SetProdSt] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acIdent] [varchar](16) NOT NULL,
    [anNo] [int] NOT NULL,
    [acIdentChild] [varchar](16) NULL,
    [anQty] [float] NULL,
    [acUM] [char](3) NULL,
    [acNote] [varchar](max) NULL,
    [acName] [varchar](80) NULL,
    [acType] [char](1) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_SetItemVET] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anItemQId] [int] NOT NULL,
    [abTransferWaitTime] [int] NULL,
    [anWaitingMilkDays] [int] NULL,
    [anWaitingMeatDays] [int] NULL,
    [anWaitingOrgansDays] [int] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tHE_ContractPrice] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acSubject] [varchar](30) NOT NULL,
    [acIdent] [varchar](16) NOT NULL,
    [acInvoInOut] [char](1) NULL,
    [adDateStart] [datetime] NOT NULL,
    [adDateEnd] [datetime] NULL,
    [anPrice] [money] NULL,
    [anRebate] [float] NULL,
    [anRebate2] [float] NULL,
    [anRebate3] [float] NULL,
    [anSalePrice] [money] NULL,
    [acFormula] [varchar](255) NULL,
    [acWayOfCalcDist] [char](1) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_LinkItemToVet] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acType] [char](1) NULL,
    [acClassif] [varchar](16) NULL,
    [acClassif2] [varchar](16) NULL,
    [acNote] [varchar](max) NULL,
    [anUserIns] [int] NULL,
    [adTimeIns] [datetime] NULL DEFAULT (getdate()),
    [anUserChg] [int] NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
-- The items of a warehouse (all warehouses when @acWarehouse is NULL) with their stock there, VAT rates and
-- waiting periods; an item without a stock row (a service) is listed with stock 0. adTimeChg is the later of the
-- item's and the stock row's change.
CREATE FUNCTION [dbo].[fVT_GetMobileIdents](@acWarehouse varchar(30))
RETURNS TABLE AS RETURN (
    SELECT i.anQId, i.acIdent, i.acName, i.acSetOfItem, i.acClassif, i.acClassif2, i.acUm, i.anSalePrice, i.anDiscount,
           i.anRetailPrice, i.anMaxRebate, i.anWarrenty, i.acVatCode, ISNULL(t.anVAT, 0) AS anVat,
           i.acVATCodeReduced, ISNULL(r.anVAT, 0) AS anVATReduced, i.acFormula, i.acDescr, i.acCostDrv, i.acDept,
           ISNULL(s.acWarehouse, @acWarehouse) AS acWarehouse, ISNULL(s.anStock, 0) AS anStock,
           CASE WHEN s.acIdent IS NULL THEN 'F' ELSE 'T' END AS ifStock,
           v.abTransferWaitTime, v.anWaitingMilkDays, v.anWaitingMeatDays, v.anWaitingOrgansDays,
           CASE WHEN s.adTimeChg > i.adTimeChg THEN s.adTimeChg ELSE i.adTimeChg END AS adTimeChg
    FROM tHE_SetItem i
    LEFT JOIN tHE_Stock s ON s.acIdent = i.acIdent AND (@acWarehouse IS NULL OR s.acWarehouse = @acWarehouse)
    LEFT JOIN tHE_SetTaxType t ON t.acVATCode = i.acVatCode
    LEFT JOIN tHE_SetTaxType r ON r.acVATCode = i.acVATCodeReduced
    LEFT JOIN tVT_SetItemVET v ON v.anItemQId = i.anQId
)
GO
