-- Stand-in for Microsoft SQL Server: the catalog views of a database, as SQLite tables "sys.<view>"
-- with just the columns that the project's queries read. Every served database gets these.
-- Long text is declared ntext (SQLite takes no (max)); the stand-in answers it as nvarchar(max).
CREATE TABLE "sys.schemas" (schema_id int, name nvarchar(128), principal_id int);
CREATE TABLE "sys.database_principals" (principal_id int, name nvarchar(128), type char(1), default_schema_name nvarchar(128), is_fixed_role bit, owning_principal_id int);
CREATE TABLE "sys.database_role_members" (role_principal_id int, member_principal_id int);
CREATE TABLE "sys.database_permissions" (major_id int, grantee_principal_id int, permission_name nvarchar(128), state char(1));
CREATE TABLE "sys.objects" (object_id int, name nvarchar(128), schema_id int, type char(2), parent_object_id int, is_ms_shipped bit);
CREATE TABLE "sys.tables" (object_id int, name nvarchar(128), schema_id int);
CREATE TABLE "sys.types" (name nvarchar(128), system_type_id tinyint, user_type_id int, schema_id int, max_length smallint, precision tinyint, scale tinyint, is_nullable bit, is_user_defined bit, is_assembly_type bit);
CREATE TABLE "sys.columns" (object_id int, column_id int, name nvarchar(128), system_type_id tinyint, user_type_id int, max_length smallint, precision tinyint, scale tinyint, collation_name nvarchar(128), is_nullable bit, is_identity bit, is_computed bit, is_rowguidcol bit, default_object_id int);
CREATE TABLE "sys.identity_columns" (object_id int, column_id int, seed_value int, increment_value int, is_not_for_replication bit);
CREATE TABLE "sys.default_constraints" (object_id int, name nvarchar(128), parent_object_id int, definition ntext);
CREATE TABLE "sys.computed_columns" (object_id int, column_id int, definition ntext, is_persisted bit);
CREATE TABLE "sys.check_constraints" (object_id int, name nvarchar(128), parent_object_id int, type char(2), definition ntext, is_not_trusted bit);
CREATE TABLE "sys.indexes" (object_id int, index_id int, name nvarchar(128), type tinyint, type_desc nvarchar(60), is_unique bit, ignore_dup_key bit, is_primary_key bit, is_unique_constraint bit, fill_factor tinyint, is_padded bit);
CREATE TABLE "sys.index_columns" (object_id int, index_id int, index_column_id int, column_id int, key_ordinal tinyint, is_descending_key bit, is_included_column bit);
CREATE TABLE "sys.xml_indexes" (object_id int, index_id int, name nvarchar(128), secondary_type char(1), using_xml_index_id int, is_padded bit, fill_factor tinyint, allow_page_locks bit, allow_row_locks bit);
CREATE TABLE "sys.foreign_keys" (object_id int, name nvarchar(128), delete_referential_action_desc nvarchar(60), update_referential_action_desc nvarchar(60), is_not_for_replication bit, is_disabled bit, is_not_trusted bit, parent_object_id int);
CREATE TABLE "sys.foreign_key_columns" (constraint_object_id int, parent_object_id int, parent_column_id int, referenced_object_id int, referenced_column_id int, constraint_column_id int);
CREATE TABLE "sys.sql_modules" (object_id int, definition ntext, uses_ansi_nulls bit, uses_quoted_identifier bit);
CREATE TABLE "sys.sql_expression_dependencies" (referencing_id int, referenced_id int);
CREATE TABLE "sys.triggers" (object_id int, name nvarchar(128), parent_class_desc nvarchar(60), parent_id int);
CREATE TABLE "sys.fulltext_catalogs" (fulltext_catalog_id int, name nvarchar(128), path nvarchar(260), is_default bit, is_accent_sensitivity_on bit, principal_id int, file_id int);
CREATE TABLE "sys.fulltext_indexes" (object_id int, unique_index_id int, fulltext_catalog_id int);
CREATE TABLE "sys.fulltext_index_columns" (object_id int, column_id int, type_column_id int, language_id int);
CREATE TABLE "sys.sysfiles" (fileid smallint, name nvarchar(128));
CREATE TABLE "sys.syslanguages" (langid smallint, lcid int, alias nvarchar(128));
