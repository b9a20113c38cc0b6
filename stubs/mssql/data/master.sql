-- Stand-in for Microsoft SQL Server: the master database. sys.databases lists every database served;
-- each data file adds its own row. A listed database without a data file is served empty.
CREATE TABLE "sys.databases" (name nvarchar(128) COLLATE NOCASE, database_id int, collation_name nvarchar(128), compatibility_level tinyint,
    is_fulltext_enabled bit, is_ansi_null_default_on bit, is_ansi_nulls_on bit, is_ansi_padding_on bit, is_ansi_warnings_on bit,
    is_arithabort_on bit, is_auto_close_on bit, is_auto_create_stats_on bit, is_auto_shrink_on bit, is_auto_update_stats_on bit,
    is_cursor_close_on_commit_on bit, is_local_cursor_default bit, is_concat_null_yields_null_on bit, is_numeric_roundabort_on bit,
    is_quoted_identifier_on bit, is_recursive_triggers_on bit, is_broker_enabled bit, is_auto_update_stats_async_on bit,
    is_date_correlation_on bit, is_trustworthy_on bit, snapshot_isolation_state tinyint, is_parameterization_forced bit,
    is_read_only bit, recovery_model_desc nvarchar(60), user_access_desc nvarchar(60), page_verify_option_desc nvarchar(60), is_db_chaining_on bit);
INSERT INTO "sys.databases" VALUES
    ('master', 1, 'SQL_Latin1_General_CP1_CI_AS', 150, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 0, 0, 'SIMPLE', 'MULTI_USER', 'CHECKSUM', 1),
    ('tempdb', 2, 'SQL_Latin1_General_CP1_CI_AS', 150, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 'SIMPLE', 'MULTI_USER', 'CHECKSUM', 1),
    ('model', 3, 'SQL_Latin1_General_CP1_CI_AS', 150, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 'FULL', 'MULTI_USER', 'CHECKSUM', 0),
    ('msdb', 4, 'SQL_Latin1_General_CP1_CI_AS', 150, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0, 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 'SIMPLE', 'MULTI_USER', 'CHECKSUM', 1);
INSERT INTO "sys.schemas" VALUES (1, 'dbo', 1), (4, 'sys', 4);
INSERT INTO "sys.database_principals" VALUES (1, 'dbo', 'S', 'dbo', 0, NULL), (4, 'sys', 'S', NULL, 0, NULL);
