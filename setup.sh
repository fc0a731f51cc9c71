#!/bin/sh
# Prepares a Debian machine for building, testing and running the back end: Mono, the three
# database servers with the project's database and user on each, the schemas of the two
# programs, CUPS with a PDF queue, and the winspool stand-in. Run as root; running it again
# changes nothing that is already in place.
set -e
cd "$(dirname "$0")"

export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y mono-complete mariadb-server postgresql firebird3.0-server \
  cups printer-driver-cups-pdf poppler-utils gcc

# MariaDB: database and user backend (ProcessadorDoERP and the framework's MySql provider).
service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS backend;
  CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
  GRANT ALL ON backend.* TO 'backend'@'localhost';"
mariadb -ubackend -pbackend backend < 004_EvreLin/schema.sql

# PostgreSQL: database and user backend (MonitorDeImpressao and the Postgres provider).
service postgresql start
su postgres -c "psql -qc \"DO \\\$\\\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'backend') THEN CREATE USER backend PASSWORD 'backend'; END IF; END \\\$\\\$\""
su postgres -c "psql -tc \"SELECT 1 FROM pg_database WHERE datname = 'backend'\"" | grep -q 1 ||
  su postgres -c "createdb -O backend backend"
PGPASSWORD=backend psql -q -h localhost -U backend backend -f 003_MonitorDeImpressao/schema.sql

# Firebird 3: user BACKEND and the database it owns (the Firebird provider). The user is made by
# SYSDBA from a database of its own, then dropped, since the security database takes no remote
# connection.
service firebird3.0 start
. /etc/firebird/3.0/SYSDBA.password
FDB=/var/lib/firebird/3.0/data/backend.fdb
[ -f $FDB ] || isql-fb -q <<SQL
CREATE DATABASE 'localhost:$FDB' USER 'SYSDBA' PASSWORD '$ISC_PASSWORD';
CREATE OR ALTER USER BACKEND PASSWORD 'backend';
GRANT CREATE DATABASE TO USER BACKEND;
COMMIT;
DROP DATABASE;
CREATE DATABASE 'localhost:$FDB' USER 'BACKEND' PASSWORD 'backend';
SQL

# CUPS with the queue PDF (cups-pdf), the printer MonitorDeImpressao's DriveProprio jobs can name.
service cups start
lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd

# The winspool stand-in, for MonitorDeImpressao's DriveGenerico jobs.
gcc -shared -fPIC -o stubs/winspool/libwinspool.Drv.so stubs/winspool/winspool.c
