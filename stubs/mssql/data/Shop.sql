-- Stand-in for Microsoft SQL Server: the sample database Shop, its tables and its catalog.
INSERT INTO master."sys.databases" VALUES
    ('Shop', 5, 'SQL_Latin1_General_CP1_CI_AS', 150, 1, 0, 1, 1, 1, 1, 0, 1, 0, 1, 0, 0, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 'FULL', 'MULTI_USER', 'CHECKSUM', 0);

CREATE TABLE "dbo.Customers" (CustomerId int, Name nvarchar(100), Email nvarchar(200), Phone nvarchar(20), Created datetime, RowGuid uniqueidentifier, Notes xml);
INSERT INTO "dbo.Customers" VALUES
    (1, 'Ann Smith', 'ann@example.com', '555-0101', '2024-01-15 10:30:00', '6F9619FF-8B86-D011-B42D-00C04FC964FF', '<notes><vip/></notes>'),
    (2, 'Sean O''Brien', NULL, NULL, '2024-02-29 23:59:59.997', '0E984725-C51C-4BF4-9960-E1C80E27ABA0', '<notes/>'),
    (3, 'Zoë Müller', 'zoe@example.com', '555-0103', '2023-12-31 00:00:00', 'A8098C1A-F86E-11DA-BD1A-00112444BE1E', NULL);
CREATE TABLE "sales.Orders" (OrderId int, CustomerId int, OrderDate datetime, Status nvarchar(20), Comment ntext);
INSERT INTO "sales.Orders" VALUES
    (1, 1, '2024-03-01 09:00:00', 'Paid', 'First order'),
    (2, 1, '2024-03-05 14:15:30.5', 'Shipped', NULL),
    (3, 2, '2024-04-10 08:00:00', 'New', 'Leave at the door, it''s "fragile"');
CREATE TABLE "sales.OrderLines" (OrderId int, LineNumber int, Product nvarchar(50), Quantity smallint, Price decimal(10,2),
    Total decimal(16,2) GENERATED ALWAYS AS (Quantity * Price) STORED);
INSERT INTO "sales.OrderLines" (OrderId, LineNumber, Product, Quantity, Price) VALUES
    (1, 1, 'Keyboard', 1, 49.90), (1, 2, 'Mouse', 2, 19.99), (2, 1, 'Monitor', 1, 189.00), (3, 1, 'Cable', 3, 4.50);
CREATE TABLE "sales.Shipments" (ShipmentId int, OrderId int, LineNumber int, ShippedOn datetime, Weight float, Label varbinary(50), IsFragile bit, TrackingNo bigint);
INSERT INTO "sales.Shipments" VALUES
    (1, 1, 1, '2024-03-02 12:00:00', 1.25, X'0A0B0C', 0, 9000000001),
    (2, 2, 1, NULL, NULL, NULL, 1, NULL);
CREATE TABLE "sales.LineExchanges" (OrderId int, LineNumber int, NewOrderId int, NewLineNumber int);
INSERT INTO "sales.LineExchanges" VALUES (2, 1, 3, 1);
CREATE TABLE "dbo.ImportLog" (Id int, Imported datetime, Extension nvarchar(8), Content varbinary, Value sql_variant);
INSERT INTO "dbo.ImportLog" VALUES (1, '2024-05-01 08:00:00', '.txt', X'48656C6C6F', 'first'), (2, '2024-05-02 08:00:00', '.txt', X'4279', NULL);

INSERT INTO "sys.schemas" VALUES (1, 'dbo', 1), (4, 'sys', 4), (5, 'sales', 1);
INSERT INTO "sys.database_principals" VALUES
    (1, 'dbo', 'S', 'dbo', 0, NULL), (2, 'guest', 'S', 'guest', 0, NULL), (3, 'INFORMATION_SCHEMA', 'S', NULL, 0, NULL),
    (4, 'sys', 'S', NULL, 0, NULL), (5, 'app_user', 'S', 'sales', 0, NULL), (7, 'o''brien', 'S', 'sales', 0, NULL), (6, 'app_readers', 'R', NULL, 0, 1),
    (16384, 'db_owner', 'R', NULL, 1, 1);
INSERT INTO "sys.database_role_members" VALUES (6, 5), (16384, 1);
INSERT INTO "sys.database_permissions" VALUES (202, 6, 'SELECT', 'G'), (203, 6, 'EXECUTE', 'G'), (201, 5, 'EXECUTE', 'W'), (0, 5, 'CONNECT', 'G');

INSERT INTO "sys.types" VALUES
    ('int', 56, 56, 4, 4, 10, 0, 1, 0, 0), ('bigint', 127, 127, 4, 8, 19, 0, 1, 0, 0), ('smallint', 52, 52, 4, 2, 5, 0, 1, 0, 0),
    ('bit', 104, 104, 4, 1, 1, 0, 1, 0, 0), ('decimal', 106, 106, 4, 17, 38, 38, 1, 0, 0), ('float', 62, 62, 4, 8, 53, 0, 1, 0, 0),
    ('datetime', 61, 61, 4, 8, 23, 3, 1, 0, 0), ('uniqueidentifier', 36, 36, 4, 16, 0, 0, 1, 0, 0),
    ('varbinary', 165, 165, 4, 8000, 0, 0, 1, 0, 0), ('nvarchar', 231, 231, 4, 8000, 0, 0, 1, 0, 0), ('xml', 241, 241, 4, -1, 0, 0, 1, 0, 0),
    ('sysname', 231, 256, 4, 256, 0, 0, 0, 0, 0), ('Phone', 231, 257, 1, 40, 0, 0, 1, 1, 0),
    ('sql_variant', 98, 98, 4, 8016, 0, 0, 1, 0, 0), ('AnyValue', 98, 258, 1, 8016, 0, 0, 1, 1, 0);

INSERT INTO "sys.objects" VALUES
    (101, 'Customers', 1, 'U', 0, 0), (102, 'Orders', 5, 'U', 0, 0), (103, 'OrderLines', 5, 'U', 0, 0), (104, 'Shipments', 5, 'U', 0, 0),
    (201, 'usp_CustomerOrders', 5, 'P', 0, 0), (202, 'vOrderTotals', 5, 'V', 0, 0), (203, 'fnOrderTotal', 1, 'FN', 0, 0),
    (204, 'trOrders_Status', 5, 'TR', 102, 0), (105, 'ImportLog', 1, 'U', 0, 0), (106, 'LineExchanges', 5, 'U', 0, 0),
    (206, 'usp_CancelOrder', 5, 'P', 0, 0), (207, 'usp_ArchiveOrder', 5, 'P', 0, 0);
INSERT INTO "sys.tables" VALUES (101, 'Customers', 1), (102, 'Orders', 5), (103, 'OrderLines', 5), (104, 'Shipments', 5),
    (105, 'ImportLog', 1), (106, 'LineExchanges', 5);

INSERT INTO "sys.columns" VALUES
    (101, 1, 'CustomerId', 56, 56, 4, 10, 0, NULL, 0, 1, 0, 0, 0),
    (101, 2, 'Name', 231, 231, 200, 0, 0, 'SQL_Latin1_General_CP1_CI_AS', 0, 0, 0, 0, 0),
    (101, 3, 'Email', 231, 231, 400, 0, 0, 'SQL_Latin1_General_CP1_CI_AS', 1, 0, 0, 0, 0),
    (101, 4, 'Phone', 231, 257, 40, 0, 0, 'SQL_Latin1_General_CP1_CI_AS', 1, 0, 0, 0, 0),
    (101, 5, 'Created', 61, 61, 8, 23, 3, NULL, 0, 0, 0, 0, 111),
    (101, 6, 'RowGuid', 36, 36, 16, 0, 0, NULL, 0, 0, 0, 1, 112),
    (101, 7, 'Notes', 241, 241, -1, 0, 0, NULL, 1, 0, 0, 0, 0),
    (102, 1, 'OrderId', 56, 56, 4, 10, 0, NULL, 0, 1, 0, 0, 0),
    (102, 2, 'CustomerId', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (102, 3, 'OrderDate', 61, 61, 8, 23, 3, NULL, 0, 0, 0, 0, 0),
    (102, 4, 'Status', 231, 231, 40, 0, 0, 'SQL_Latin1_General_CP1_CI_AS', 0, 0, 0, 0, 121),
    (102, 5, 'Comment', 231, 231, -1, 0, 0, 'SQL_Latin1_General_CP1_CI_AS', 1, 0, 0, 0, 0),
    (103, 1, 'OrderId', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (103, 2, 'LineNumber', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (103, 3, 'Product', 231, 231, 100, 0, 0, 'SQL_Latin1_General_CP1_CI_AS', 0, 0, 0, 0, 0),
    (103, 4, 'Quantity', 52, 52, 2, 5, 0, NULL, 0, 0, 0, 0, 0),
    (103, 5, 'Price', 106, 106, 9, 10, 2, NULL, 0, 0, 0, 0, 0),
    (103, 6, 'Total', 106, 106, 9, 16, 2, NULL, 1, 0, 1, 0, 0),
    (104, 1, 'ShipmentId', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (104, 2, 'OrderId', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (104, 3, 'LineNumber', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (104, 4, 'ShippedOn', 61, 61, 8, 23, 3, NULL, 1, 0, 0, 0, 0),
    (104, 5, 'Weight', 62, 62, 8, 53, 0, NULL, 1, 0, 0, 0, 0),
    (104, 6, 'Label', 165, 165, 50, 0, 0, NULL, 1, 0, 0, 0, 0),
    (104, 7, 'IsFragile', 104, 104, 1, 1, 0, NULL, 0, 0, 0, 0, 141),
    (104, 8, 'TrackingNo', 127, 127, 8, 19, 0, NULL, 1, 0, 0, 0, 0),
    (105, 1, 'Id', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (105, 2, 'Imported', 61, 61, 8, 23, 3, NULL, 0, 0, 0, 0, 0),
    (105, 3, 'Extension', 231, 231, 16, 0, 0, 'SQL_Latin1_General_CP1_CI_AS', 0, 0, 0, 0, 0),
    (105, 4, 'Content', 165, 165, -1, 0, 0, NULL, 0, 0, 0, 0, 0),
    (105, 5, 'Value', 98, 98, 8016, 0, 0, NULL, 1, 0, 0, 0, 0),
    (106, 1, 'OrderId', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (106, 2, 'LineNumber', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (106, 3, 'NewOrderId', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0),
    (106, 4, 'NewLineNumber', 56, 56, 4, 10, 0, NULL, 0, 0, 0, 0, 0);
INSERT INTO "sys.identity_columns" VALUES (101, 1, 1, 1, 0), (102, 1, 1000, 1, 1);
INSERT INTO "sys.default_constraints" VALUES
    (111, 'DF_Customers_Created', 101, '(getdate())'), (112, 'DF_Customers_RowGuid', 101, '(newid())'),
    (121, 'DF_Orders_Status', 102, '(N''New'')'), (141, 'DF_Shipments_IsFragile', 104, '((0))');
INSERT INTO "sys.computed_columns" VALUES (103, 6, '([Quantity]*[Price])', 1);
INSERT INTO "sys.check_constraints" VALUES (122, 'CK_Orders_Status', 102, 'C', '([Status]=N''Shipped'' OR [Status]=N''Paid'' OR [Status]=N''New'')', 0);

INSERT INTO "sys.indexes" VALUES
    (101, 1, 'PK_Customers', 1, 'CLUSTERED', 1, 0, 1, 0, 0, 0),
    (101, 2, 'UQ_Customers_Email', 2, 'NONCLUSTERED', 1, 0, 0, 1, 90, 0),
    (101, 3, 'PXML_Customers_Notes', 3, 'XML', 0, 0, 0, 0, 0, 0),
    (101, 4, 'IXML_Customers_Notes_Path', 3, 'XML', 0, 0, 0, 0, 0, 0),
    (102, 1, 'PK_Orders', 1, 'CLUSTERED', 1, 0, 1, 0, 0, 0),
    (102, 2, 'IX_Orders_Customer_Date', 2, 'NONCLUSTERED', 0, 0, 0, 0, 0, 0),
    (103, 1, 'PK_OrderLines', 1, 'CLUSTERED', 1, 0, 1, 0, 0, 0),
    (104, 1, 'PK_Shipments', 1, 'CLUSTERED', 1, 0, 1, 0, 0, 0),
    (105, 2, 'UQ_ImportLog_Id', 2, 'NONCLUSTERED', 1, 1, 0, 0, 80, 0),
    (106, 1, 'PK_LineExchanges', 1, 'CLUSTERED', 1, 0, 1, 0, 0, 0);
INSERT INTO "sys.index_columns" VALUES
    (101, 1, 1, 1, 1, 0, 0), (101, 2, 1, 3, 1, 0, 0), (101, 3, 1, 7, 1, 0, 0), (101, 4, 1, 7, 1, 0, 0),
    (102, 1, 1, 1, 1, 0, 0), (102, 2, 1, 2, 1, 0, 0), (102, 2, 2, 3, 2, 1, 0), (102, 2, 3, 4, 0, 0, 1),
    (103, 1, 1, 1, 1, 0, 0), (103, 1, 2, 2, 2, 0, 0), (104, 1, 1, 1, 1, 0, 0), (105, 2, 1, 1, 1, 0, 0),
    (106, 1, 1, 1, 1, 0, 0), (106, 1, 2, 2, 2, 0, 0), (106, 1, 3, 3, 3, 0, 0), (106, 1, 4, 4, 4, 0, 0);
INSERT INTO "sys.xml_indexes" VALUES
    (101, 3, 'PXML_Customers_Notes', NULL, NULL, 0, 0, 1, 1), (101, 4, 'IXML_Customers_Notes_Path', 'P', 3, 0, 0, 1, 1);

INSERT INTO "sys.foreign_keys" VALUES
    (123, 'FK_Orders_Customers', 'NO_ACTION', 'NO_ACTION', 0, 0, 0, 102),
    (131, 'FK_OrderLines_Orders', 'CASCADE', 'NO_ACTION', 0, 0, 0, 103),
    (142, 'FK_Shipments_OrderLines', 'NO_ACTION', 'NO_ACTION', 1, 0, 0, 104),
    (151, 'FK_LineExchanges_OrderLines', 'NO_ACTION', 'NO_ACTION', 0, 0, 0, 106),
    (152, 'FK_LineExchanges_NewOrderLines', 'NO_ACTION', 'NO_ACTION', 0, 0, 0, 106);
INSERT INTO "sys.foreign_key_columns" VALUES
    (123, 102, 2, 101, 1, 1), (131, 103, 1, 102, 1, 1), (142, 104, 3, 103, 2, 2), (142, 104, 2, 103, 1, 1),
    (151, 106, 1, 103, 1, 1), (152, 106, 3, 103, 1, 1), (151, 106, 2, 103, 2, 2), (152, 106, 4, 103, 2, 2);

INSERT INTO "sys.sql_modules" VALUES
    (201, 'CREATE PROCEDURE sales.usp_CustomerOrders
    @Name nvarchar(100)
AS
SELECT OrderId, Total FROM sales.vOrderTotals WHERE Name = @Name', 1, 1),
    (202, 'CREATE VIEW sales.vOrderTotals
AS
SELECT o.OrderId, c.Name, dbo.fnOrderTotal(o.OrderId) AS Total
FROM sales.Orders o JOIN dbo.Customers c ON c.CustomerId = o.CustomerId', 1, 1),
    (203, 'CREATE FUNCTION dbo.fnOrderTotal(@OrderId int)
RETURNS decimal(16, 2)
AS
BEGIN
    RETURN (SELECT SUM(Total) FROM sales.OrderLines WHERE OrderId = @OrderId)
END', 1, 0),
    (204, 'CREATE TRIGGER sales.trOrders_Status ON sales.Orders
AFTER UPDATE
AS
IF UPDATE(Status) PRINT ''Order status changed''', 1, 1),
    (206, 'CREATE PROCEDURE sales.usp_CancelOrder
    @OrderId int
AS
DELETE FROM sales.OrderLines WHERE OrderId = @OrderId
EXEC sales.usp_ArchiveOrder @OrderId, 0', 1, 1),
    (207, 'CREATE PROCEDURE sales.usp_ArchiveOrder
    @OrderId int, @Cancel bit
AS
IF @Cancel = 1
    EXEC sales.usp_CancelOrder @OrderId
ELSE
    UPDATE sales.Orders SET Status = N''Archived'' WHERE OrderId = @OrderId', 1, 1),
    (205, 'CREATE TRIGGER trgSchemaLog ON DATABASE FOR CREATE_TABLE, ALTER_TABLE
AS
PRINT ''Schema changed''', 1, 1);
INSERT INTO "sys.sql_expression_dependencies" VALUES (201, 202), (202, 203), (202, 102), (202, 101), (203, 103), (204, 102), (206, 207), (207, 206);
INSERT INTO "sys.triggers" VALUES (204, 'trOrders_Status', 'OBJECT_OR_COLUMN', 102), (205, 'trgSchemaLog', 'DATABASE', 0);

INSERT INTO "sys.fulltext_catalogs" VALUES (5, 'ShopCatalog', NULL, 1, 0, 1, NULL);
INSERT INTO "sys.fulltext_indexes" VALUES (101, 1, 5), (105, 2, 5);
INSERT INTO "sys.fulltext_index_columns" VALUES (101, 2, NULL, 1033), (105, 4, 3, 1033);
INSERT INTO "sys.syslanguages" VALUES (0, 1033, 'English');
INSERT INTO "sys.sysfiles" VALUES (1, 'Shop');
