-- The DB2 catalog the DB2 client stand-in (stubs/DB2.cs) serves: schema syscat, as views over this
-- database's own objects in its user schemas, names in upper case as DB2 keeps them. PostgreSQL
-- has no packages, so syscat.packages is empty. Applied by `pgserver.sh catalog DATABASE`.
SET client_min_messages = warning;
CREATE SCHEMA IF NOT EXISTS syscat;
GRANT USAGE ON SCHEMA syscat TO PUBLIC;

CREATE OR REPLACE VIEW syscat.schemata AS
SELECT n.oid, upper(n.nspname) AS schemaname FROM pg_namespace n
WHERE n.nspname NOT IN ('information_schema', 'dbo', 'syscat', 'sys') AND n.nspname NOT LIKE 'pg\_%';

CREATE OR REPLACE VIEW syscat.tables AS
SELECT s.schemaname AS tabschema, upper(c.relname) AS tabname, CASE c.relkind WHEN 'v' THEN 'V' ELSE 'T' END AS type
FROM pg_class c JOIN syscat.schemata s ON s.oid = c.relnamespace WHERE c.relkind IN ('r', 'p', 'v');

CREATE OR REPLACE VIEW syscat.views AS
SELECT s.schemaname AS viewschema, upper(c.relname) AS viewname, pg_get_viewdef(c.oid, true) AS text
FROM pg_class c JOIN syscat.schemata s ON s.oid = c.relnamespace WHERE c.relkind = 'v';

CREATE OR REPLACE VIEW syscat.columns AS
SELECT s.schemaname AS tabschema, upper(c.relname) AS tabname, upper(a.attname) AS colname, a.attnum - 1 AS colno
FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN syscat.schemata s ON s.oid = c.relnamespace
WHERE c.relkind IN ('r', 'p', 'v') AND a.attnum > 0 AND NOT a.attisdropped ORDER BY 1, 2, 4;

CREATE OR REPLACE VIEW syscat.procedures AS
SELECT s.schemaname AS procschema, upper(p.proname) AS procname, pg_get_functiondef(p.oid) AS text
FROM pg_proc p JOIN syscat.schemata s ON s.oid = p.pronamespace WHERE p.prokind = 'p';

CREATE OR REPLACE VIEW syscat.functions AS
SELECT s.schemaname AS funcschema, upper(p.proname) AS funcname, pg_get_functiondef(p.oid) AS body
FROM pg_proc p JOIN syscat.schemata s ON s.oid = p.pronamespace WHERE p.prokind = 'f';

CREATE OR REPLACE VIEW syscat.packages AS
SELECT ''::text AS pkgschema, ''::text AS pkgname, ''::text AS func_path WHERE false;

-- a trigger's text: its definition and the function it runs
CREATE OR REPLACE VIEW syscat.triggers AS
SELECT s.schemaname AS trigschema, upper(t.tgname) AS trigname, upper(c.relname) AS tabname,
       pg_get_triggerdef(t.oid, true) || E';\n' || pg_get_functiondef(t.tgfoid) AS text
FROM pg_trigger t JOIN pg_class c ON c.oid = t.tgrelid JOIN syscat.schemata s ON s.oid = c.relnamespace
WHERE NOT t.tgisinternal;

GRANT SELECT ON ALL TABLES IN SCHEMA syscat TO PUBLIC;
