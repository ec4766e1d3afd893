#!/usr/bin/env bash
# RalmeZa, as root on Debian:
#   bash run.sh start  serves the site on http://127.0.0.1:8080 in the foreground, keeping the database
#   bash run.sh test   the same on a fresh database, then runs every test and stops what it started
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-start}
root=$PWD
pg_lsclusters -h 2>/dev/null | grep -q online && postgres_was_running=yes || postgres_was_running=no

missing=""
for package in curl mono-devel mono-fastcgi-server4 nginx-light postgresql libgdiplus libmono-microsoft-web-infrastructure1.0-cil; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

# PostgreSQL, and the database when it is missing (the test command always makes it anew)
version=$(ls /etc/postgresql | sort -V | tail -n 1)
pg_lsclusters -h | grep -q "^$version main .* online" || pg_ctlcluster "$version" main start
started=""
stop() {
    for pid in $started; do kill "$pid" 2>/dev/null || true; done
    if [ "$mode" = test ] && [ "$postgres_was_running" = no ]; then pg_ctlcluster "$version" main stop; fi
}
trap stop EXIT
as_postgres() { su postgres -c "$1"; }
as_postgres "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'ralmeza'\"" | grep -q 1 ||
    as_postgres "psql -qc \"CREATE ROLE ralmeza LOGIN PASSWORD 'ralmeza'\""
[ "$mode" = test ] && as_postgres "dropdb --if-exists ralmeza"
if ! as_postgres "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'ralmeza'\"" | grep -q 1; then
    as_postgres "createdb -O ralmeza ralmeza"
    cat src/RalmeZa.Data/schema.sql stubs/EntityFramework6.Npgsql/operators.sql |
        PGPASSWORD=ralmeza psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U ralmeza ralmeza
fi

dotnet build RalmeZa.slnx -nologo -v q -clp:ErrorsOnly

# the site: fastcgi-mono-server4 behind nginx
fastcgi-mono-server4 /applications=/:"$root/src/RalmeZa.Web" /socket=tcp:127.0.0.1:9000 &
started="$started $!"
if [ "$mode" != test ]; then
    nginx -p "$root/deploy/" -c nginx.conf
    exit
fi
nginx -p "$root/deploy/" -c nginx.conf &
started="$started $!"
for i in $(seq 120); do
    curl -fs -o /dev/null http://127.0.0.1:8080/Account/Login && break
    sleep 1
done
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/RalmeZa.Tests/bin/Debug/net48/RalmeZa.Tests.dll
