#!/usr/bin/env bash
# Build and test: installs what is missing, starts MariaDB, builds the solution and runs the tests.
set -e
cd "$(dirname "$0")"
need=""
for p in mono-complete xvfb xauth libgdiplus fonts-liberation mariadb-server; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need
fi
# The parts' SQL names one table in two cases (MovCaja and movcaja), as MySQL on Windows allows.
cnf=/etc/mysql/mariadb.conf.d/99-enterprise.cnf
[ -f "$cnf" ] || printf '[mysqld]\nlower_case_table_names=1\n' > "$cnf"
if mysqladmin ping --silent 2>/dev/null && [ "$(mysql -N -e 'SELECT @@lower_case_table_names')" != 1 ]; then
  mysqladmin shutdown
  sleep 2
fi
if ! mysqladmin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
# The user the tests and examples read from their settings (ENTERPRISE_DB_USER, ENTERPRISE_DB_PWD).
user=${ENTERPRISE_DB_USER:-enterprise}
pwd=${ENTERPRISE_DB_PWD:-enterprise}
mysql -e "CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$pwd';
  CREATE USER IF NOT EXISTS '$user'@'%' IDENTIFIED BY '$pwd';
  GRANT ALL PRIVILEGES ON *.* TO '$user'@'localhost' WITH GRANT OPTION;
  GRANT ALL PRIVILEGES ON *.* TO '$user'@'%' WITH GRANT OPTION;"
# The ERP's sample database (stubs/ERP/erp-db.sql) for the examples; the tests load their own copies.
erp=${ENTERPRISE_ERP_DB:-erp}
mysql -e "DROP DATABASE IF EXISTS $erp; CREATE DATABASE $erp CHARACTER SET utf8mb4;"
mysql --default-character-set=utf8mb4 "$erp" < stubs/ERP/erp-db.sql
export MONO_IOMAP=all
dotnet build EnterpriseApplications.sln
xvfb-run -a dotnet test tests/tests.csproj --no-build
