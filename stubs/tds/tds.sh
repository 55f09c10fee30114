#!/bin/bash
# Starts the SQL Server stand-in (TdsServer.exe, built by `dotnet build Oblanex.sln`) and gives it
# what the programs expect of that server, on the PostgreSQL of pgserver.sh:
#   - database master (the login catalog of Crawl Setup and the crawl) with the SQL Server catalogs;
#   - login sa with the password of LandeRen.exe.config's phindit connection string, and its database phindit, whose
#     sp_AddWordAndData stores each call's values in table words;
#   - host name sqlserver.example (that connection string's server) pointed at 127.0.0.1 in /etc/hosts.
#   tds.sh start     prepares the above and starts the stand-in unless 127.0.0.1:1433 answers
#                    (log: /tmp/tds-stand-in.log)
set -e
here=$(cd "$(dirname "$0")" && pwd)
psql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
[ "$1" = start ] || { echo "usage: $0 start" >&2; exit 2; }
bash "$here/../pgserver.sh" start
bash "$here/../pgserver.sh" login sa '<password>'
for db in master phindit; do
    psql -v db="$db" <<'SQL'
SELECT format('CREATE DATABASE %I', :'db') WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = :'db') \gexec
SQL
    bash "$here/../pgserver.sh" catalog "$db"
done
psql -d phindit <<'SQL'
SET client_min_messages = warning;
ALTER DATABASE phindit OWNER TO sa;
SET ROLE sa;
CREATE TABLE IF NOT EXISTS words (word text, dbname text, filename text, objname text, data text, crc int,
    added timestamptz DEFAULT now());
CREATE OR REPLACE FUNCTION sp_AddWordAndData(word text, dbname text, filename text, objname text,
    data text DEFAULT NULL, crc int DEFAULT NULL) RETURNS void LANGUAGE sql AS
$$ INSERT INTO words (word, dbname, filename, objname, data, crc) VALUES ($1, $2, $3, $4, $5, $6) $$;
SQL
grep -q '[[:space:]]sqlserver\.example\b' /etc/hosts || echo '127.0.0.1 sqlserver.example' >> /etc/hosts
up() { (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; }
up && exit 0
setsid mono "$here/bin/TdsServer.exe" >> /tmp/tds-stand-in.log 2>&1 < /dev/null &
for i in $(seq 50); do up && exit 0; sleep 0.2; done
echo "the TDS stand-in did not start: see /tmp/tds-stand-in.log" >&2; exit 1
