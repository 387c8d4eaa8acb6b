-- Stand-in for Microsoft SQL Server: the ERP's invoice (POS move), fiscalisation and cash-register objects the web app
-- uses, with only the columns it uses. The procedures that write them are in Procedures/Invoices.cs.
CREATE TABLE [dbo].[tHE_Move] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [acDocType] [char](4) NULL,
    [adDate] [datetime] NULL,
    [acReceiver] [char](30) NULL,
    [acPayMethod] [char](3) NULL,
    [acDept] [varchar](30) NULL,
    [adDateVAT] [datetime] NULL,
    [anForPay] [money] NULL,
    [anVAT] [money] NULL,
    [anValue] [money] NULL,
    [anDiscount] [money] NULL,
    [anClerk] [int] NULL,
    [acIssuer] [char](30) NULL,
    [acCurrency] [char](3) NULL,
    [adDateTimePrint] [datetime] NULL,
    [acFiscStatus] [char](1) NULL,
    [acDoc1] [char](13) NULL,
    [anRoundItem] [money] NULL,
    [anRoundValueOC] [money] NULL
)
GO
-- anVAT is the VAT rate of the line; anRTPrice the retail price with VAT, anPrice the price without it.
CREATE TABLE [dbo].[tHE_MoveItem] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [acLnkKey] [char](13) NULL,
    [anLnkNo] [int] NULL,
    [acIdent] [varchar](16) NULL,
    [acName] [varchar](80) NULL,
    [anQty] [decimal](19, 6) NULL,
    [acUM] [char](3) NULL,
    [anPrice] [float] NULL,
    [anRTPrice] [money] NULL,
    [anRebate] [float] NULL,
    [acVATCode] [char](2) NULL,
    [anVAT] [decimal](19, 6) NULL,
    [anPVVAT] [money] NULL,
    [anPVVATBase] [money] NULL,
    [anPVForPay] [money] NULL,
    [insuranceItem] [char](1) NULL
)
GO
CREATE TABLE [dbo].[tHE_MoveCash] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [acPayMethod] [varchar](3) NULL,
    [anAmount] [money] NULL,
    [acCurrency] [varchar](3) NULL
)
GO
CREATE TABLE [dbo].[tHE_MoveItemSerialNo] (
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [acType] [char](1) NULL,
    [acSerialNo] [varchar](100) NOT NULL,
    [acIdent] [char](16) NULL,
    [anQty] [decimal](19, 6) NULL,
    [adDateDue] [datetime] NULL
)
GO
-- acType 'MS': acKey cancels (storno) acLnkKey; 'ZR': Z report acKey closes the receipt acLnkKey.
CREATE TABLE [dbo].[tHE_LinkMoveMove] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [acLnkKey] [char](13) NOT NULL,
    [acType] [char](2) NOT NULL
)
GO
-- A line acKey/anNo that belongs to the line acLnkKey/anLnkNo (the sub-items of a package line).
CREATE TABLE [dbo].[tHE_LinkMoveItemMoveItem] (
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [acLnkKey] [char](13) NOT NULL,
    [anLnkNo] [int] NOT NULL
)
GO
CREATE TABLE [dbo].[tHE_MoveFiscalisation] (
    [acKey] [char](13) NOT NULL,
    [acWorkPlace] [varchar](20) NULL,
    [anFiscalDevice] [int] NULL,
    [anFiscalNumber] [int] NULL,
    [acZIK] [varchar](40) NULL,
    [acJIR] [varchar](40) NULL,
    [acDocType] [char](4) NULL,
    [acYearInv] [int] NULL,
    [acError] [varchar](max) NULL,
    [adFiscalDate] [datetime] NULL,
    [acFiscalDevice] [varchar](30) NULL,
    [acBarcode] [varchar](255) NULL,
    [acFiscalNumber] [varchar](30) NULL,
    [anFiscVersion] [int] NULL
)
GO
CREATE TABLE [dbo].[tHE_MoveFiscalisationRequest] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [adDateTime] [datetime] NULL,
    [acRequest] [varchar](max) NULL,
    [acResponse] [varchar](max) NULL,
    [acError] [varchar](max) NULL,
    [acStatus] [int] NULL
)
GO
CREATE TABLE [dbo].[tHE_MoveFiscalPrints] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [adTime] [datetime] NULL,
    [anUserId] [int] NULL
)
GO
-- Fiscal business premises (workplaces), written by pVT_TranBusinessPremisesFromMobileToPA.
CREATE TABLE [dbo].[tHE_FiscalWorkPlace] (
    [acWorkPlace] [varchar](20) NOT NULL,
    [adStartDate] [datetime] NULL,
    [acDesc] [varchar](100) NULL,
    [anFiscalDevice] [varchar](50) NULL,
    [acDocType] [char](4) NULL
)
GO
CREATE VIEW [dbo].[vHE_FiscalWorkPlace] AS
    SELECT acWorkPlace, adStartDate, acDesc, anFiscalDevice, acDocType FROM tHE_FiscalWorkPlace
GO
CREATE TABLE [dbo].[tVT_LnkTreatmentAnimalBillingMoveItem] (
    [anQID] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [anSubNo] [int] NOT NULL,
    [acLnkKey] [char](13) NOT NULL,
    [anLnkNo] [int] NOT NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
-- Cash-register receipts (acType 'P': a payment of invoices); acDoc1 is the Z report that closed the receipt.
CREATE TABLE [dbo].[tHE_CashReg] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [acSubject] [char](30) NULL,
    [acDocType] [char](4) NULL,
    [acType] [char](1) NULL,
    [anValue] [money] NULL,
    [anPaid] [money] NULL,
    [adDate] [datetime] NULL,
    [acNote] [varchar](max) NULL,
    [acCurrency] [char](3) NULL,
    [anClerk] [int] NULL,
    [acDoc1] [varchar](35) NULL,
    [adTimeIns] [datetime] NULL DEFAULT (getdate())
)
GO
-- One payment of a receipt: acLnkKey is the invoice paid.
CREATE TABLE [dbo].[tHE_CashRegItem] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [acLnkKey] [char](13) NULL,
    [anNo] [int] NULL,
    [acName] [varchar](50) NULL,
    [acPayMethod] [char](3) NULL,
    [anAmount] [money] NULL
)
GO
-- Shared with the treatments' signatures: made here only when no earlier schema file made it.
IF OBJECT_ID('tPA_Signature') IS NULL
CREATE TABLE [dbo].[tPA_Signature] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acSignature] [varbinary](max) NULL
)
GO
CREATE TABLE [dbo].[tPA_LinkCashRegSignature] (
    [anCashRegID] [int] NOT NULL,
    [anSignatureID] [int] NOT NULL
)
GO
-- The invoices (acKey) a cash-register receipt (acLnkKey) pays, from its items.
CREATE VIEW [dbo].[tHE_LinkMoveCashReg] AS
    SELECT DISTINCT i.acLnkKey AS acKey, i.acKey AS acLnkKey FROM tHE_CashRegItem i WHERE i.acLnkKey IS NOT NULL
GO
CREATE VIEW [dbo].[vHE_CashRegItemOverview] AS
    SELECT DISTINCT i.acKey AS acLnkKey, m.acKey, m.adDate, m.adDateTimePrint, m.acReceiver, m.anForPay
    FROM tHE_CashRegItem i JOIN tHE_Move m ON m.acKey = i.acLnkKey
GO
-- The receipts of the open cash register: moves not yet closed by a Z report. anKeyNum is the number part of the
-- key (year, doc type, number); acUserId the clerk's login.
CREATE VIEW [dbo].[vHE_POSMoveReceipt] AS
    SELECT m.acKey, m.acDocType, m.adDate, m.adDateTimePrint, m.anForPay, m.acReceiver,
           CAST(SUBSTRING(m.acKey, 7, 7) AS int) AS anKeyNum, u.acUserId
    FROM tHE_Move m LEFT JOIN tPA_User u ON u.anUserId = m.anClerk
    WHERE NOT EXISTS (SELECT 1 FROM tHE_LinkMoveMove z WHERE z.acLnkKey = m.acKey AND z.acType = 'ZR')
GO
-- Items invoiced as insurance items.
CREATE VIEW [dbo].[vVT_InsuranceItem] AS
    SELECT DISTINCT acIdent FROM tHE_MoveItem WHERE insuranceItem = 'T'
GO
-- The company's primary currency from a date on (adDateValid), and the function giving the one of a date.
CREATE TABLE [dbo].[tHE_SetPrimCurrency] (
    [adDateValid] [datetime] NOT NULL,
    [acCurrency] [char](3) NOT NULL
)
GO
CREATE FUNCTION [dbo].[fHE_GetPrimCurrency](@dDate datetime) RETURNS char(3) AS
BEGIN
    RETURN (SELECT TOP 1 acCurrency FROM tHE_SetPrimCurrency WHERE adDateValid <= @dDate ORDER BY adDateValid DESC)
END
GO
