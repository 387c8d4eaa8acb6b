-- Stand-in for Microsoft SQL Server: the ERP's animal tables (base animals, the six species, the deleted-animals log)
-- and the speciality and orientation codebooks, with only the columns the web app uses.
CREATE TABLE [dbo].[tVT_Animals] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acId] [varchar](20) NOT NULL PRIMARY KEY,
    [acSubject] [varchar](30) NULL,
    [acNote] [varchar](max) NULL,
    [acName] [varchar](100) NULL,
    [acSex] [char](1) NULL,
    [acStatus] [char](1) NULL,
    [adBirthDate] [datetime] NULL,
    [anTypeID] [int] NULL,
    [anCategoryID] [int] NULL,
    [anBreedID] [int] NULL,
    [anOrientationQId] [int] NULL,
    [anDataFormType] [int] NULL,
    [anAnimalSpeciality1] [int] NULL,
    [anAnimalSpeciality2] [int] NULL,
    [anAnimalSpeciality3] [int] NULL,
    [acIsGroup] [char](1) NULL,
    [acGmid] [varchar](30) NULL,
    [anGroupNoOfAnimals] [int] NULL,
    [acFatherID] [varchar](20) NULL,
    [acFatherName] [varchar](100) NULL,
    [acFatherBreed] [varchar](50) NULL,
    [adFatherBirthDate] [datetime] NULL,
    [acFatherRepNum] [varchar](30) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
-- What deleting an animal in the ERP leaves behind: its keys and the time of deletion.
CREATE TABLE [dbo].[tVT_AnimalsDeleted] (
    [anQId] [int] NOT NULL,
    [acId] [varchar](20) NULL,
    [acSubject] [varchar](30) NULL,
    [acName] [varchar](100) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalsCats] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acId] [varchar](20) NOT NULL PRIMARY KEY,
    [anCatWeight] [float] NULL,
    [acCatPassportNum] [varchar](30) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalsCattle] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acId] [varchar](20) NOT NULL PRIMARY KEY,
    [acCattleIsBullMother] [char](1) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalsDogs] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acId] [varchar](20) NOT NULL PRIMARY KEY,
    [anDogWeight] [float] NULL,
    [acDogPassportNum] [varchar](30) NULL,
    [acDogNumberId] [varchar](30) NULL,
    [acDogColour] [varchar](50) NULL,
    [acDogSpecSigns] [varchar](255) NULL,
    [adDogSubscribe] [datetime] NULL,
    [adDogUnsubscribe] [datetime] NULL,
    [acDogPedigreeNum] [varchar](30) NULL,
    [acDogTattooNum] [varchar](30) NULL,
    [acDogHairLenId] [varchar](10) NULL,
    [acDogUnSubscribeId] [varchar](10) NULL,
    [adDogPassIssueDate] [datetime] NULL,
    [acDogSuppDocComplete] [char](1) NULL,
    [acDogSuppDoc] [varchar](255) NULL,
    [acDogSizeId] [varchar](10) NULL,
    [acDogSource] [char](1) NULL,
    [acDogSourceMotherId] [varchar](20) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalsHoofed] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acId] [varchar](20) NOT NULL PRIMARY KEY,
    [acHoofedColor] [varchar](50) NULL,
    [acHoofedMIsFood] [char](1) NULL,
    [acHoofedMNumberId] [varchar](20) NULL,
    [acHoofedMPedigreeNum] [varchar](30) NULL,
    [acHoofedMotherId] [varchar](20) NULL,
    [acHoofedFatherId] [varchar](20) NULL,
    [acHoofedFatherName] [varchar](50) NULL,
    [acHoofedMotherName] [varchar](50) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalsPigs] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acId] [varchar](20) NOT NULL PRIMARY KEY,
    [anPigWeight] [float] NULL,
    [anPigLocation] [varchar](50) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalsSmallCattle] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acId] [varchar](20) NOT NULL PRIMARY KEY,
    [acSmallCattleNumericID] [varchar](20) NULL,
    [anSmallCattleWeight] [float] NULL,
    [acSmallCattleLocation] [varchar](50) NULL,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalSpeciality] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [acSpecialityName] [varchar](100) NULL,
    [abIsActive] [int] NOT NULL DEFAULT 1,
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
CREATE TABLE [dbo].[tVT_AnimalTypeOrientation] (
    [anQId] [int] IDENTITY(1,1) NOT NULL,
    [anDataFormType] [int] NULL,
    [acOrientationKey] [varchar](10) NULL,
    [acOrientation] [varchar](100) NULL,
    [abIsActive] [int] NULL,
    [anUserIns] [int] NULL,
    [anUserChg] [int] NULL,
    [adTimeIns] [datetime] NULL DEFAULT (getdate()),
    [adTimeChg] [datetime] NULL DEFAULT (getdate())
)
GO
