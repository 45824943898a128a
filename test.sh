#!/bin/sh
# Installs what SimInst needs on Debian (as root), builds it and runs the tests: sh test.sh
# It starts MariaDB with the database of setup-db.sql, and Xvfb on :99 when there is no display.
set -e
cd "$(dirname "$0")"
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xdotool mariadb-server gcc
sh stubs/setup.sh

if ! mysqladmin ping >/dev/null 2>&1
then
	mysqld_safe --user=mysql >/dev/null 2>&1 &
	for i in $(seq 60)
	do
		mysqladmin ping >/dev/null 2>&1 && break
		sleep 1
	done
fi
mysql -u root < setup-db.sql

if [ -z "$DISPLAY" ]
then
	Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
	export DISPLAY=:99
	sleep 2
fi

dotnet build tests
cd tests/bin/Debug/net48
mono xunit.console.exe Tests.dll -noshadow
