#!/bin/bash
# Stops what start.sh started (with "web": only nginx and the fastcgi server).
cd "$(dirname "$0")/.."
[ -f run/nginx.pid ] && nginx -p "$(pwd)/" -c scripts/nginx.conf -s stop 2>/dev/null
[ -f run/fastcgi.pid ] && kill "$(cat run/fastcgi.pid)" 2>/dev/null
rm -f run/nginx.pid run/fastcgi.pid
[ "$1" = web ] && exit 0
[ -f run/correo.pid ] && kill "$(cat run/correo.pid)" 2>/dev/null; rm -f run/correo.pid
if [ -f run/mariadb.started ]; then service mariadb stop >/dev/null; rm -f run/mariadb.started; fi
exit 0
