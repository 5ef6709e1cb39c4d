#!/usr/bin/env bash
# Starts PostgreSQL on localhost:5434 (a fresh cluster, trust authentication) with the database mitevan from schema.sql.
set -e
cd "$(dirname "$0")"
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || { apt-get update && apt-get install -y postgresql; }
PATH="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1):$PATH"
run() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if ! pg_isready -q -h localhost -p 5434; then
  d=$(mktemp -d); [ "$(id -u)" = 0 ] && chown postgres "$d"
  run initdb -D "$d" -U postgres -A trust --locale=C.UTF-8 -E UTF8 >/dev/null
  run pg_ctl -D "$d" -o "-p 5434 -k $d -c listen_addresses=localhost" -l "$d/log" -w start >/dev/null
fi
q() { psql -h localhost -p 5434 -U postgres -v ON_ERROR_STOP=1 -qtA "$@"; }
[ "$(q -c "SELECT 1 FROM pg_database WHERE datname='mitevan'")" = 1 ] || { q -c "CREATE DATABASE mitevan"; q -d mitevan -f schema.sql; }
