#!/usr/bin/env bash
# Installs (where missing) and starts MariaDB and an SMTP server on 127.0.0.1, creates the test
# database from 002_QuadaRelCore/sql/schema.sql and runs the Core tests against both.
set -euo pipefail
cd "$(dirname "$0")"

export QUADAREL_DB_HOST=127.0.0.1 QUADAREL_DB_NAME=quadarel_test QUADAREL_DB_USER=quadarel QUADAREL_DB_PASSWORD=quadarel
export QUADAREL_SMTP_PORT=2525 QUADAREL_MAILDIR=/tmp/quadarel-mail

if ! command -v mariadbd >/dev/null || ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || [ ! -d /usr/share/fonts/truetype/dejavu ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server python3-aiosmtpd fonts-dejavu-core >/dev/null
fi

if ! mariadb-admin ping >/dev/null 2>&1; then
  /etc/init.d/mariadb start >/dev/null
fi

mkdir -p "$QUADAREL_MAILDIR"/{tmp,new,cur}
if ! (exec 3<>/dev/tcp/127.0.0.1/$QUADAREL_SMTP_PORT) 2>/dev/null; then
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:$QUADAREL_SMTP_PORT -c aiosmtpd.handlers.Mailbox "$QUADAREL_MAILDIR" >/tmp/quadarel-smtp.log 2>&1 &
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$QUADAREL_SMTP_PORT) 2>/dev/null && break; sleep 0.2; done
fi

mariadb <<SQL
DROP DATABASE IF EXISTS $QUADAREL_DB_NAME;
CREATE DATABASE $QUADAREL_DB_NAME CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$QUADAREL_DB_USER'@'localhost' IDENTIFIED BY '$QUADAREL_DB_PASSWORD';
CREATE USER IF NOT EXISTS '$QUADAREL_DB_USER'@'127.0.0.1' IDENTIFIED BY '$QUADAREL_DB_PASSWORD';
GRANT ALL ON $QUADAREL_DB_NAME.* TO '$QUADAREL_DB_USER'@'localhost';
GRANT ALL ON $QUADAREL_DB_NAME.* TO '$QUADAREL_DB_USER'@'127.0.0.1';
SQL
mariadb "$QUADAREL_DB_NAME" < 002_QuadaRelCore/sql/schema.sql

dotnet test tests/QuadaRel.Core.Tests
