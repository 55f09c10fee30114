#!/bin/bash
# Stand-in for the database servers: Debian's PostgreSQL 15 on 127.0.0.1:5432 serves as the DB2
# and Oracle servers (through the client stand-ins DB2.cs and OracleClient.cs) and behind the
# SQL Server stand-in (stubs/tds).
#   pgserver.sh start                  starts the server
#   pgserver.sh login USER PASSWORD    makes a login role, or sets its password
#   pgserver.sh catalog DATABASE       creates in DATABASE the catalogs the crawlers query, as
#                                      views over its own objects (stubs/catalog-*.sql)
set -e
here=$(cd "$(dirname "$0")" && pwd)
psql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
case "$1" in
start)
    pg_lsclusters -h | grep -q . || pg_createcluster 15 main >/dev/null
    pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
    ;;
login)
    psql -v user="$2" -v pw="$3" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN CREATEDB', :'user') WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'user') \gexec
SELECT format('ALTER ROLE %I PASSWORD %L', :'user', :'pw') \gexec
SQL
    ;;
catalog)
    for f in "$here"/catalog-*.sql; do [ -e "$f" ] && psql -d "$2" -f "$f"; done
    ;;
*)
    echo "usage: $0 start | login USER PASSWORD | catalog DATABASE" >&2; exit 2
    ;;
esac
