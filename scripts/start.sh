#!/bin/bash
# Builds the application, starts MariaDB (loading db/schema.sql if the database is missing, or
# always with NUEVA_BD=1), and serves src/ with fastcgi-mono-server4 behind nginx at http://127.0.0.1:8080/.
set -e
cd "$(dirname "$0")/.."
REPO="$(pwd)"
mkdir -p run/tmp src/Upload/Excel
dotnet build src/NormeRia.csproj -v q -nologo

if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null
    touch run/mariadb.started
fi
if [ -n "$NUEVA_BD" ] || ! mysql -e "use normeria_prueba3" 2>/dev/null; then
    mysql < db/schema.sql
fi

# The mail server stand-in (stubs/mail/) at 127.0.0.1:2525; each message it receives is kept under run/mail/.
if ! { [ -f run/correo.pid ] && kill -0 "$(cat run/correo.pid)" 2>/dev/null; }; then
    nohup /usr/bin/python3 stubs/mail/servidor_correo.py --puerto 2525 --directorio "$REPO/run/mail" > run/correo.log 2>&1 &
    echo $! > run/correo.pid
fi

bash scripts/stop.sh web
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$REPO/src" /socket=tcp:127.0.0.1:9000 \
    > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
nginx -p "$REPO/" -c scripts/nginx.conf

for i in $(seq 1 120); do
    if curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Home/Login | grep -q 200; then
        echo "NormeRia is running at http://127.0.0.1:8080/ (login page: /Home/Login, user admin / admin)"
        exit 0
    fi
    sleep 1
done
echo "NormeRia did not answer at http://127.0.0.1:8080/; see run/fastcgi.log" >&2
exit 1
