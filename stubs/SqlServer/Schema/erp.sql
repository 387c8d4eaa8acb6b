-- Stand-in for Microsoft SQL Server: the ERP company database objects the web app uses (only the columns it uses).
CREATE TABLE [dbo].[tPA_SysParamSys] (
    [acSerialNo] [varchar](30) NULL,
    [acRegUser] [varchar](255) NULL,
    [anBuildNo] [int] NULL,
    [acLocalization] [varchar](10) NULL
)
GO
CREATE TABLE [dbo].[tPA_SysParamInst] (
    [acCode] [varchar](255) NULL
)
GO
CREATE TABLE [dbo].[tHE_SetCountry] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acCountry] [varchar](3) NOT NULL,
    [acCurrency] [char](3) NULL
)
GO
CREATE TABLE [dbo].[tVT_Log] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [adFieldDA] [datetime] NULL DEFAULT (getdate()),
    [acFieldSA] [varchar](255) NULL,
    [anFieldNA] [bigint] NULL,
    [acFieldSB] [varchar](50) NULL,
    [acFieldSC] [varchar](max) NULL,
    [acFieldSD] [varchar](10) NULL
)
GO
