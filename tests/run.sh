#!/bin/bash
# The test command: builds both programs and runs the xunit tests under Mono, with the X display
# (Mono's WinForms needs one) and the database stand-ins the tests talk to.
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all FONTCONFIG_FILE=$PWD/stubs/fonts.conf
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    # A lock left by an Xvfb that no longer runs would keep a new one from starting.
    kill -0 $(cat /tmp/.X99-lock 2>/dev/null) 2>/dev/null || { rm -f /tmp/.X99-lock /tmp/.X11-unix/X99; setsid Xvfb :99 -nolisten tcp >/dev/null 2>&1 & sleep 1; }
fi
bash stubs/pgserver.sh start
# An autovacuum worker in a test database would make the tests' DROP DATABASE ... WITH (FORCE) fail.
runuser -u postgres -- psql -qc 'ALTER SYSTEM SET autovacuum = off' -c 'SELECT pg_reload_conf()' >/dev/null
dotnet build Oblanex.sln -nologo -v q || exit 1
bash stubs/signin.sh start || exit 1
bash stubs/tds/tds.sh start || exit 1
out=$(mktemp)
dotnet test tests/Tests.csproj --no-build -nologo 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$out" | tail -1
exit $rc
