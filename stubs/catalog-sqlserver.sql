-- The SQL Server catalogs the SQL Server stand-in (stubs/tds) serves, as views and functions in
-- schema dbo (on the stand-in's search path) over this database's own objects. Applied to a
-- database by `pgserver.sh catalog DATABASE`.
SET client_min_messages = warning;
CREATE SCHEMA IF NOT EXISTS dbo;
GRANT USAGE ON SCHEMA dbo TO PUBLIC;

-- master.dbo.sysdatabases: the databases the login may open (`use [name]`)
CREATE OR REPLACE VIEW dbo.sysdatabases AS
SELECT datname::text AS name, oid::int AS dbid
FROM pg_database
WHERE datallowconn AND NOT datistemplate AND has_database_privilege(oid, 'CONNECT');

-- sysobjects: tables 'U', views 'V', procedures and functions 'P' (a trigger's function is served
-- with its trigger), triggers 'TR'; status < 0 marks the stand-in's own procedures (schema dbo)
CREATE OR REPLACE VIEW dbo.sysobjects AS
WITH s AS (SELECT oid, nspname FROM pg_namespace
           WHERE nspname NOT IN ('pg_catalog', 'information_schema') AND nspname NOT LIKE 'pg\_%'),
ext AS (SELECT objid FROM pg_depend WHERE deptype = 'e')
SELECT c.relname::text AS name, c.oid::int AS id, CASE WHEN c.relkind IN ('r', 'p') THEN 'U' ELSE 'V' END AS type, 1 AS status
FROM pg_class c JOIN s ON s.oid = c.relnamespace
WHERE c.relkind IN ('r', 'p', 'v', 'm') AND s.nspname NOT IN ('dbo', 'syscat', 'sys') AND c.oid NOT IN (SELECT objid FROM ext)
UNION ALL
SELECT p.proname::text, p.oid::int, 'P', CASE WHEN s.nspname = 'dbo' THEN -2147483648 ELSE 1 END
FROM pg_proc p JOIN s ON s.oid = p.pronamespace
WHERE p.prokind IN ('f', 'p') AND p.prorettype <> 'trigger'::regtype AND p.oid NOT IN (SELECT objid FROM ext)
UNION ALL
SELECT t.tgname::text, t.oid::int, 'TR', 1
FROM pg_trigger t JOIN pg_class c ON c.oid = t.tgrelid JOIN s ON s.oid = c.relnamespace
WHERE NOT t.tgisinternal;

GRANT SELECT ON dbo.sysdatabases, dbo.sysobjects TO PUBLIC;

-- sp_helptext @objname: the source of a procedure, view or trigger, one row per line
CREATE OR REPLACE FUNCTION dbo.sp_helptext(objname text) RETURNS TABLE ("Text" text)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY
    SELECT regexp_split_to_table(src, E'\r?\n') FROM (
        SELECT CASE o.type
            WHEN 'P' THEN pg_get_functiondef(o.id::oid)
            WHEN 'V' THEN format('CREATE VIEW %s AS', o.name) || E'\n' || pg_get_viewdef(o.id::oid, true)
            ELSE pg_get_triggerdef(o.id::oid, true) || E';\n' || pg_get_functiondef(t.tgfoid)
        END AS src
        FROM dbo.sysobjects o LEFT JOIN pg_trigger t ON o.type = 'TR' AND t.oid = o.id::oid
        WHERE lower(o.name) = lower(objname) AND o.type <> 'U'
        ORDER BY o.type, o.id) x;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'There is no text for object ''%''.', objname;
    END IF;
END $$;
