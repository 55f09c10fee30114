-- The Oracle dictionary the Oracle client stand-in (stubs/OracleClient.cs) serves: views user_tables,
-- user_objects, user_source, user_triggers and user_tab_columns in schema sys (on the database's
-- search path), over the objects the connected login owns in this database's user schemas, names
-- in upper case as Oracle keeps them. Applied by `pgserver.sh catalog DATABASE`.
SET client_min_messages = warning;
CREATE SCHEMA IF NOT EXISTS sys;
GRANT USAGE ON SCHEMA sys TO PUBLIC;
SELECT format('ALTER DATABASE %I SET search_path = "$user", public, sys', current_database()) \gexec

CREATE OR REPLACE VIEW sys.user_objects AS
WITH s AS (SELECT oid FROM pg_namespace
           WHERE nspname NOT IN ('information_schema', 'dbo', 'syscat', 'sys') AND nspname NOT LIKE 'pg\_%')
SELECT CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'TABLE' END AS object_type, upper(c.relname) AS object_name, c.oid
FROM pg_class c JOIN s ON s.oid = c.relnamespace
WHERE c.relkind IN ('r', 'p', 'v') AND c.relowner = current_user::regrole
UNION ALL
SELECT CASE p.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END, upper(p.proname), p.oid
FROM pg_proc p JOIN s ON s.oid = p.pronamespace
WHERE p.prokind IN ('f', 'p') AND p.proowner = current_user::regrole
UNION ALL
SELECT 'TRIGGER', upper(t.tgname), t.oid
FROM pg_trigger t JOIN pg_class c ON c.oid = t.tgrelid JOIN s ON s.oid = c.relnamespace
WHERE NOT t.tgisinternal AND c.relowner = current_user::regrole;

CREATE OR REPLACE VIEW sys.user_tables AS
SELECT object_name AS table_name FROM sys.user_objects WHERE object_type = 'TABLE';

CREATE OR REPLACE VIEW sys.user_tab_columns AS
SELECT o.object_name AS table_name, upper(a.attname) AS column_name, a.attnum AS column_id, format_type(a.atttypid, a.atttypmod) AS data_type
FROM sys.user_objects o JOIN pg_attribute a ON a.attrelid = o.oid
WHERE o.object_type IN ('TABLE', 'VIEW') AND a.attnum > 0 AND NOT a.attisdropped ORDER BY 1, 3;

-- a routine's source, one row per line
CREATE OR REPLACE VIEW sys.user_source AS
SELECT o.object_name AS name, o.object_type AS type, l.line, l.text
FROM sys.user_objects o, regexp_split_to_table(pg_get_functiondef(o.oid), E'\r?\n') WITH ORDINALITY AS l(text, line)
WHERE o.object_type IN ('FUNCTION', 'PROCEDURE') ORDER BY 1, 2, 3;

-- a trigger's body: its definition and the function it runs
CREATE OR REPLACE VIEW sys.user_triggers AS
SELECT o.object_name AS trigger_name, upper(c.relname) AS table_name,
       pg_get_triggerdef(t.oid, true) || E';\n' || pg_get_functiondef(t.tgfoid) AS trigger_body
FROM sys.user_objects o JOIN pg_trigger t ON t.oid = o.oid JOIN pg_class c ON c.oid = t.tgrelid
WHERE o.object_type = 'TRIGGER';

GRANT SELECT ON ALL TABLES IN SCHEMA sys TO PUBLIC;
