#!/bin/bash
# Installs what the build, the start and the tests need (Debian packages); run as root.
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light mariadb-server python3-aiosmtpd openssl ca-certificates >/dev/null

# The mail server stand-in (stubs/mail/): a certificate for localhost / 127.0.0.1, trusted by this machine and by Mono.
if [ ! -f /usr/local/share/ca-certificates/normeria-correo.crt ]; then
    openssl req -x509 -newkey rsa:2048 -sha256 -nodes -days 3650 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -addext "basicConstraints=critical,CA:TRUE" \
        -keyout /etc/ssl/private/normeria-correo.key -out /usr/local/share/ca-certificates/normeria-correo.crt 2>/dev/null
fi
update-ca-certificates >/dev/null
cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
