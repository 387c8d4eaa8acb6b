-- Stand-in for Microsoft SQL Server: the Hermes hosting database (which ERP databases each user may use).
CREATE TABLE [dbo].[_Host_Databases] (
    [ID] [int] NOT NULL,
    [acDatabase] [varchar](128) NULL,
    [anHostServerID] [int] NULL
)
GO
CREATE TABLE [dbo].[_Host_Db_Users] (
    [acUserId] [varchar](50) NOT NULL,
    [DatabaseId] [int] NOT NULL,
    [acFF] [char](1) NULL,
    [acFV] [char](1) NULL,
    [acFH] [char](1) NULL,
    [acFM] [char](1) NULL,
    [acFO] [char](1) NULL
)
GO
-- Hosting users with their numeric ids (remote support starts sessions for anUserId).
CREATE TABLE [dbo].[_Host_Users] (
    [acUserId] [varchar](50) NOT NULL,
    [anUserId] [int] NOT NULL
)
GO
