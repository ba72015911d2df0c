#!/bin/sh
# Starts PostgreSQL where it is down and makes the database torrelio anew from torrelio.sql.
set -e
cd "$(dirname "$0")"
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
drop database if exists torrelio;
drop role if exists torrelio;
create role torrelio login password 'torrelio';
create database torrelio owner torrelio;
SQL
PGPASSWORD=torrelio psql -q -h 127.0.0.1 -U torrelio -d torrelio -v ON_ERROR_STOP=1 -f torrelio.sql
