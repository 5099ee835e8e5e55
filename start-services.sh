#!/usr/bin/env bash
# Installs and starts what both programs need: MariaDB with database temp_test, and the
# syllable-service stub on 127.0.0.1:8085. Safe to run again. Run as root.
set -euo pipefail
cd "$(dirname "$0")"

if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb start
# The programs log in as root@localhost over TCP with an empty password.
mariadb -u root -e "ALTER USER root@localhost IDENTIFIED VIA mysql_native_password USING PASSWORD('') OR unix_socket"
mariadb -u root < db/schema.sql

stub_answers() { curl -s -o /dev/null --max-time 2 http://127.0.0.1:8085/; }

if ! stub_answers; then
  (cd stubs/syllable-service && npm ci --no-audit --no-fund)
  nohup node stubs/syllable-service/server.js > stubs/syllable-service/server.log 2>&1 &
  for _ in $(seq 1 50); do
    stub_answers && break
    sleep 0.2
  done
fi
stub_answers
echo "MariaDB and the syllable-service stub are running."
