#!/bin/bash
# Installs what the build, the start and the tests need (Debian packages); run as root.
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light mariadb-server python3-aiosmtpd openssl ca-certificates >/dev/null
