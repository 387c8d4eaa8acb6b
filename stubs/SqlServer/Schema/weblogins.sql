-- Stand-in for Microsoft SQL Server: the weblogins database of the remote-support (ISL) jobs, reached through the
-- dbNeuromancer connection (only the columns the web app and ISL_StartSession use).
CREATE TABLE [dbo].[ISL_SURVEY] (
    [INT_ID] [int] NOT NULL,
    [SATISFACTION] [int] NULL,
    [PROFESIONALISM] [int] NULL,
    [SOLVED] [int] NULL,
    [SUGGESTION] [varchar](max) NULL
)
GO
-- One row per remote-support session (interaction): ISL_StartSession starts it, the supporter's code is set when one takes it.
CREATE TABLE [dbo].[ISL_LOG] (
    [INT_ID] [bigint] IDENTITY(1,1) NOT NULL,
    [USER_ID] [int] NOT NULL,
    [DESCRIPTION] [varchar](max) NULL,
    [ISL_USR_CODE] [varchar](50) NULL
)
GO
