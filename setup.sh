#!/usr/bin/env bash
# Installs what the service and its tests need, starts PostgreSQL, creates the login role and the
# two databases (vtmanager from db/, bilhetagem from the stand-in in stubs/) and loads them.
# Running it again does no harm: what is there already is kept.
set -euo pipefail
cd "$(dirname "$0")"

pacotes="mono-devel mono-4.0-service postgresql unixodbc odbc-postgresql python3-aiosmtpd"
if ! dpkg -s $pacotes >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $pacotes
fi

pg_lsclusters -h | while read -r versao nome _ estado _; do
    [ "$estado" = online ] || pg_ctlcluster "$versao" "$nome" start
done

como_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtA "$@"; }
[ -n "$(como_postgres -c "SELECT 1 FROM pg_roles WHERE rolname = 'cct'")" ] ||
    como_postgres -c "CREATE ROLE cct LOGIN PASSWORD 'cct'"

for banco in vtmanager:db/vtmanager.sql bilhetagem:stubs/bilhetagem.sql; do
    if [ -z "$(como_postgres -c "SELECT 1 FROM pg_database WHERE datname = '${banco%%:*}'")" ]; then
        como_postgres -c "CREATE DATABASE ${banco%%:*} OWNER cct"
    fi
    PGPASSWORD=cct PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q -h localhost -U cct -d "${banco%%:*}" -f "${banco#*:}"
done
