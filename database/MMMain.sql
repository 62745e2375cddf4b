-- RenteTor main database MMMain (SQL Server): reference tables, reached from the automation
-- database by three-part names [MMMain].[dbo].[X] and directly through the main connection string.
CREATE TABLE [dbo].[RefMobileCarrier] (
  [MobileCarrierId] smallint NOT NULL PRIMARY KEY, [CarrierName] nvarchar(100) NOT NULL,
  [TextDomain] nvarchar(100) NOT NULL, [AttachmentDomain] nvarchar(100) NULL, [DisabledInd] bit NOT NULL);

CREATE TABLE [dbo].[RefApplication] (
  [ApplicationId] smallint NOT NULL PRIMARY KEY, [ApplicationKeyword] nvarchar(50) NULL, [DisabledInd] bit NULL);

CREATE TABLE [dbo].[RefApplicationExecutable] (
  [ApplicationId] smallint NOT NULL, [ExecutableId] smallint NOT NULL, [ExecutableName] nvarchar(200) NULL,
  [ShortName] nvarchar(100) NULL, [ExecutableKeyword] nvarchar(50) NULL, [FileOrURL] nvarchar(1000) NULL,
  [AssistAvailInd] bit NULL, [DisabledInd] bit NULL,
  CONSTRAINT [PK_RefApplicationExecutable] PRIMARY KEY ([ApplicationId], [ExecutableId]));

CREATE TABLE [dbo].[RefCountry] (
  [CountryId] int NOT NULL PRIMARY KEY, [CountryName] nvarchar(100) NOT NULL);
GO

INSERT INTO [dbo].[RefMobileCarrier] ([MobileCarrierId], [CarrierName], [TextDomain], [AttachmentDomain], [DisabledInd]) VALUES
  (1, N'AT&T', N'txt.att.net', N'mms.att.net', 0),
  (2, N'T-Mobile', N'tmomail.net', N'tmomail.net', 0),
  (3, N'Verizon', N'vtext.com', N'vzwpix.com', 0),
  (4, N'US Cellular', N'email.uscc.net', N'mms.uscc.net', 0);

INSERT INTO [dbo].[RefApplication] ([ApplicationId], [ApplicationKeyword], [DisabledInd]) VALUES
  (1, N'rentetor', 0),
  (2, N'mmidle', 0);

INSERT INTO [dbo].[RefApplicationExecutable] ([ApplicationId], [ExecutableId], [ExecutableName], [ShortName], [ExecutableKeyword], [FileOrURL], [AssistAvailInd], [DisabledInd]) VALUES
  (1, 1, N'RenteTor: Home', N'Home', N'rentetor', N'RenteTor.exe', 0, 0),
  (1, 2, N'RenteTor: Administraction', N'Admin', N'zalnetor', N'ZalneTor.exe', 0, 0),
  (1, 3, N'Larkspur Automation: Dashboard', N'Dashboard', N'selnotec', N'SelnoTec.exe', 0, 0),
  (1, 4, N'RenteTor: Jobs Designer', N'Designer', N'mellevan', N'MelleVan.exe', 0, 0),
  (1, 5, N'RenteTor: Jobs Launcher', N'Launcher', N'mmautolauncher', N'MMAutoLauncher.exe', 0, 0),
  (1, 6, N'RenteTor: Jobs Reporter', N'Reporter', N'evdenex', N'EvdeNex.exe', 0, 0),
  (2, 1, N'Idle Bird', N'Bird', N'mmidlebird', N'MMIdleBird.exe', 1, 0),
  (2, 2, N'Idle Car', N'Car', N'mmidlecar', N'MMIdleCar.exe', 1, 0),
  (2, 3, N'Idle Time', N'Time', N'mmidletime', N'MMIdleTime.exe', 1, 0),
  (2, 4, N'Idle Player', N'Player', N'mmidleplayer', N'MMIdlePlayer.exe', 1, 0),
  (2, 5, N'Idle Browser', N'Browser', N'mmidlebrowser', N'MMIdleBrowser.exe', 1, 0);
GO

-- Sounds (MMLibM.SoundDBFunctions); MMLibM.SoundSongs plays Sounds\<SoundKeyword>.wav from the program's folder.
CREATE TABLE [dbo].[RefSound] (
  [SoundId] smallint NOT NULL PRIMARY KEY, [SoundKeyword] nvarchar(50) NOT NULL, [SoundName] nvarchar(100) NOT NULL,
  [DisabledInd] bit NOT NULL);
GO

INSERT INTO [dbo].[RefSound] ([SoundId], [SoundKeyword], [SoundName], [DisabledInd]) VALUES
  (1, N'bip', N'Bip', 0),
  (2, N'chime', N'Chime', 0),
  (3, N'alarm', N'Alarm', 0);
GO
