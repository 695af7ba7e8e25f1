#!/bin/bash
# PostgreSQL and MariaDB on this machine for the query-plan and query-result tests
# (QueryPlanTests: PROFILER_TEST_PG, PROFILER_TEST_MYSQL). Non-interactive and idempotent; run as root.
set -e
export DEBIAN_FRONTEND=noninteractive
if ! command -v pg_ctlcluster >/dev/null 2>&1 || ! command -v mariadb-admin >/dev/null 2>&1; then
	apt-get update -qq
	apt-get install -y -qq postgresql mariadb-server >/dev/null
fi
service postgresql start
service mariadb start
for i in $(seq 1 60); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
for i in $(seq 1 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done

su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DO $$ BEGIN
	IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'profiler') THEN
		CREATE ROLE profiler LOGIN PASSWORD 'profiler';
	END IF;
END $$;
SQL
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'profiler_test'\"" | grep -q 1 \
	|| su postgres -c "createdb -O profiler profiler_test"

mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS profiler_test;
CREATE USER IF NOT EXISTS 'profiler'@'localhost' IDENTIFIED BY 'profiler';
CREATE USER IF NOT EXISTS 'profiler'@'127.0.0.1' IDENTIFIED BY 'profiler';
GRANT ALL ON profiler_test.* TO 'profiler'@'localhost';
GRANT ALL ON profiler_test.* TO 'profiler'@'127.0.0.1';
SQL
