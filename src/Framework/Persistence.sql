-- SQL Server schema for Framework.Persistence
CREATE TABLE PersistentStorage (SessionId uniqueidentifier PRIMARY KEY, IpAddress nvarchar(45), Expires datetime);
CREATE TABLE PersistentData (SessionId uniqueidentifier, Item nvarchar(255), Value nvarchar(max) NULL, PRIMARY KEY (SessionId, Item));
GO
CREATE PROCEDURE p_NewSession @ipaddress nvarchar(45) AS
	INSERT PersistentStorage OUTPUT inserted.SessionId VALUES (NEWID(), @ipaddress, DATEADD(minute, 20, GETDATE()));
GO
CREATE PROCEDURE p_StorePersistentData @sessionid uniqueidentifier, @sessionitem nvarchar(255), @sessionitemvalue nvarchar(max) = NULL AS
	DELETE PersistentData WHERE SessionId = @sessionid AND Item = @sessionitem;
	INSERT PersistentData SELECT SessionId, @sessionitem, @sessionitemvalue FROM PersistentStorage WHERE SessionId = @sessionid AND Expires > GETDATE();
	SELECT @@ROWCOUNT;
GO
CREATE PROCEDURE p_GetPersistentObjectData @sessionid uniqueidentifier, @sessionitem nvarchar(255) AS
	SELECT Value FROM PersistentData d JOIN PersistentStorage s ON s.SessionId = d.SessionId
	WHERE d.SessionId = @sessionid AND Item = @sessionitem AND Expires > GETDATE();
GO
