#!/usr/bin/env bash
# Installs MariaDB when it is missing, starts it on this machine and creates
# database dac and user dac (password dac) at localhost. Safe to run again.
set -e
if ! command -v mariadb >/dev/null || ! [ -x /usr/sbin/mariadbd ]; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb status >/dev/null || service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS dac;
CREATE USER IF NOT EXISTS 'dac'@'localhost' IDENTIFIED BY 'dac';
GRANT ALL ON dac.* TO 'dac'@'localhost';"
