-- Stand-in for Microsoft SQL Server: the ERP objects of the calendar, fiscal counters and subject co-financing
-- (only the columns the web app uses). The calendar procedures are in Procedures/Calendar.cs.
CREATE TABLE [dbo].[tPA_Calendar] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [adDate] [datetime] NULL,
    [adDateStart] [datetime] NULL,
    [adDateEnd] [datetime] NULL,
    [acNote] [varchar](max) NULL,
    [acStatus] [char](1) NULL,
    [acTitle] [varchar](255) NULL,
    [anTaskTemplateQId] [int] NULL
)
GO
CREATE TABLE [dbo].[tPA_CalendarTaskTemplate] (
    [anQid] [int] IDENTITY(1,1) NOT NULL,
    [acName] [varchar](255) NOT NULL,
    [anDeptQid] [int] NULL,
    [anTime] [int] NULL,
    [anWorkFlowID] [int] NULL,
    [acNote] [varchar](max) NULL,
    [abUrgentTask] [bit] NULL
)
GO
-- The user a calendar entry belongs to; acType 'A' = assigned to that user.
CREATE TABLE [dbo].[tPA_LinkCalendarUser] (
    [anCalendarQId] [int] NOT NULL,
    [acType] [char](1) NOT NULL,
    [anUserID] [int] NOT NULL
)
GO
CREATE TABLE [dbo].[tVT_VetAppointment] (
    [anQID] [int] IDENTITY(1,1) NOT NULL,
    [acSubject] [varchar](30) NULL
)
GO
CREATE TABLE [dbo].[tPA_LinkCalendarAppointment] (
    [anCalendarQId] [int] NOT NULL,
    [anAppointmentQId] [int] NOT NULL
)
GO
-- The app inserts into the two tables below without a column list: these are all their columns, in this order.
CREATE TABLE [dbo].[tPA_LinkCalendarTreatment] (
    [anCalendarQId] [int] NOT NULL,
    [anTreatmentQId] [int] NOT NULL,
    [adTimeIns] [datetime] NULL,
    [anUserIns] [int] NULL,
    [adTimeChg] [datetime] NULL,
    [anUserChg] [int] NULL
)
GO
CREATE TABLE [dbo].[tPA_LinkCalendarAnimals] (
    [anCalendarQId] [int] NOT NULL,
    [anAnimalQId] [int] NOT NULL,
    [adTimeIns] [datetime] NULL,
    [anUserIns] [int] NULL,
    [adTimeChg] [datetime] NULL,
    [anUserChg] [int] NULL
)
GO
CREATE TABLE [dbo].[tPA_SetFiscalCounter] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anYear] [int] NOT NULL,
    [anType] [int] NOT NULL,
    [anStartFrom] [int] NULL,
    [adTimeIns] [datetime] NULL,
    [anUserIns] [int] NULL,
    [adTimeChg] [datetime] NULL,
    [anUserChg] [int] NULL
)
GO
CREATE TABLE [dbo].[tVT_SubjectCoFinancing] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anSubjectQId] [int] NOT NULL,
    [anIdentQId] [int] NOT NULL,
    [anPercent] [decimal](19, 6) NULL,
    [anValue] [money] NOT NULL,
    [adValidFrom] [datetime] NULL,
    [adValidTo] [datetime] NULL,
    [abActive] [bit] NOT NULL,
    [adTimeIns] [datetime] NULL,
    [anUserIns] [int] NULL,
    [adTimeChg] [datetime] NULL,
    [anUserChg] [int] NULL,
    [acName] [varchar](255) NULL
)
GO
