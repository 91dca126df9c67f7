#!/usr/bin/env bash
# Stand-in for the database server: starts or stops a throwaway PostgreSQL on 127.0.0.1 with the
# user, password and database that the tests and the example connect with.
# Usage: bash stubs/pg.sh start|stop   (port: BRINONEX_PGPORT, default 54329)
set -eu
PORT=${BRINONEX_PGPORT:-54329}
DATA=/tmp/brinonex-pg
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
case "${1:-start}" in
  start)
    if [ ! -d "$DATA" ]; then
      mkdir -p "$DATA"; [ "$(id -u)" = 0 ] && chown postgres "$DATA"
      echo postgres > /tmp/brinonex-pw; chmod 644 /tmp/brinonex-pw
      as_pg "$BIN/initdb" -D "$DATA" -E UTF8 --locale=C -U postgres --auth=scram-sha-256 --pwfile=/tmp/brinonex-pw >/dev/null
    fi
    as_pg "$BIN/pg_ctl" -D "$DATA" status >/dev/null 2>&1 || as_pg "$BIN/pg_ctl" -D "$DATA" -o "-p $PORT -c listen_addresses=127.0.0.1 -k /tmp" -l "$DATA/log" -w start >/dev/null
    export PGPASSWORD=postgres
    if [ "$(psql -h 127.0.0.1 -p "$PORT" -U postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname='brinonex'")" != 1 ]; then
      psql -q -h 127.0.0.1 -p "$PORT" -U postgres -c "CREATE USER brinonex PASSWORD 'brinonex'" -c "CREATE DATABASE brinonex OWNER brinonex"
    fi
    echo "PostgreSQL on 127.0.0.1:$PORT" ;;
  stop)
    as_pg "$BIN/pg_ctl" -D "$DATA" -m fast stop >/dev/null ;;
esac
