-- What SMSPanel.Common uses of the SMS panel database: the audit and quick logs, the SMS lines and the
-- RabbitMQ id sequence. Plain T-SQL for SQL Server.

CREATE TABLE dbo.Audits
(
    ID bigint IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    SessionID nvarchar(100) NULL,
    AuditID nvarchar(100) NOT NULL,
    IPAddress nvarchar(50) NULL,
    UserName nvarchar(256) NULL,
    URLAccessed nvarchar(2000) NULL,
    TimeAccessed datetime NOT NULL,
    Data nvarchar(max) NULL
);
GO

CREATE TABLE dbo.QuickLogs
(
    ID bigint IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    Subject nvarchar(500) NULL,
    Description nvarchar(max) NULL,
    CreateDate datetime NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.SMSLines
(
    Number nvarchar(50) NOT NULL PRIMARY KEY,
    SMSRoutes_ID int NOT NULL
);
GO

CREATE SEQUENCE dbo.Sequence_RabbitMQId AS bigint START WITH 1 INCREMENT BY 1;
GO

CREATE PROCEDURE dbo.uspAudit_Insert
    @sessionID nvarchar(100),
    @auditID nvarchar(100),
    @ipAddress nvarchar(50),
    @userName nvarchar(256),
    @urlAccessed nvarchar(2000),
    @timeAccessed datetime,
    @data nvarchar(max)
AS
    INSERT INTO dbo.Audits (SessionID, AuditID, IPAddress, UserName, URLAccessed, TimeAccessed, Data)
    VALUES (@sessionID, @auditID, @ipAddress, @userName, @urlAccessed, @timeAccessed, @data);
GO

CREATE PROCEDURE dbo.uspQuickLogs_Insert
    @subject nvarchar(500),
    @description nvarchar(max)
AS
    INSERT INTO dbo.QuickLogs (Subject, Description) VALUES (@subject, @description);
GO

CREATE PROCEDURE dbo.uspQuickLogs_Exists
    @subject nvarchar(500),
    @description nvarchar(max),
    @result bit OUTPUT
AS
    SET @result = CASE WHEN EXISTS (SELECT 1 FROM dbo.QuickLogs WHERE Subject = @subject AND Description = @description)
                       THEN 1 ELSE 0 END;
GO
