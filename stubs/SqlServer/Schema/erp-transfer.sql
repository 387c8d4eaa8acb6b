-- Stand-in for Microsoft SQL Server: the ERP document tables a warehouse transfer (pVT_CreateTransferMobile) writes.
-- The invoices area owns them: each is made here, with only the columns the transfer writes (and tHE_Move.anForPay,
-- which the owner's debt reads), when no schema file before this one (in name order) has made it.
IF OBJECT_ID('tHE_Move') IS NULL
CREATE TABLE [dbo].[tHE_Move] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [acDocType] [char](4) NULL,
    [adDate] [datetime] NULL,
    [acIssuer] [char](30) NULL,
    [acReceiver] [char](30) NULL,
    [acDept] [varchar](30) NULL,
    [anClerk] [int] NULL,
    [anValue] [money] NULL,
    [anForPay] [money] NULL
)
GO
IF OBJECT_ID('tHE_MoveItem') IS NULL
CREATE TABLE [dbo].[tHE_MoveItem] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [acIdent] [varchar](16) NULL,
    [acName] [varchar](80) NULL,
    [anQty] [decimal](19, 6) NULL,
    [acUM] [char](3) NULL,
    [anPrice] [float] NULL
)
GO
IF OBJECT_ID('tHE_MoveItemSerialNo') IS NULL
CREATE TABLE [dbo].[tHE_MoveItemSerialNo] (
    [acKey] [char](13) NOT NULL,
    [anNo] [int] NOT NULL,
    [acIdent] [char](16) NULL,
    [acSerialNo] [varchar](100) NOT NULL,
    [anQty] [decimal](19, 6) NULL,
    [adDateDue] [datetime] NULL
)
GO
