#!/usr/bin/python3
# NormeRia's mail server stand-in: a local SMTP server on 127.0.0.1 (Debian's python3-aiosmtpd) for the
# e-mails the application sends (purchase orders, quotes, receipts...), since no real mail server can be
# reached from here. It offers STARTTLS with the certificate that scripts/setup.sh makes and trusts, and
# AUTH (LOGIN/PLAIN) that accepts the user and password named in the `parametros` table (email, password),
# read from the database at each login, or given with --usuario/--clave. It delivers nothing: each message
# it receives is kept as a file <directory>/<time>.eml (X-MailFrom/X-RcptTo lines, then the message as sent).
# Started by scripts/start.sh (pid in run/correo.pid), stopped by scripts/stop.sh.
import argparse, os, ssl, subprocess, time
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

a = argparse.ArgumentParser()
a.add_argument("--puerto", type=int, default=2525)
a.add_argument("--directorio", default="run/mail")
a.add_argument("--certificado", default="/usr/local/share/ca-certificates/normeria-correo.crt")
a.add_argument("--llave", default="/etc/ssl/private/normeria-correo.key")
a.add_argument("--base", default="normeria_prueba3")
a.add_argument("--usuario")
a.add_argument("--clave")
args = a.parse_args()
os.makedirs(args.directorio, exist_ok=True)


def credenciales():
    if args.usuario is not None:
        return [(args.usuario, args.clave or "")]
    r = subprocess.run(["mysql", "-N", "-B", "-e", "SELECT email, password FROM parametros", args.base],
                       capture_output=True, text=True)
    return [tuple((linea.split("\t") + [""])[:2]) for linea in r.stdout.splitlines()]


def autenticar(server, session, envelope, mechanism, auth_data):
    usuario = auth_data.login.decode("utf-8", "replace")
    clave = auth_data.password.decode("utf-8", "replace")
    return AuthResult(success=(usuario, clave) in credenciales())


class Guardar:
    async def handle_DATA(self, server, session, envelope):
        nombre = os.path.join(args.directorio, "%.6f" % time.time())
        with open(nombre + ".tmp", "wb") as f:
            f.write(("X-MailFrom: %s\r\nX-RcptTo: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))).encode())
            f.write(envelope.original_content or envelope.content)
        os.rename(nombre + ".tmp", nombre + ".eml")
        return "250 OK"


# Mono's TLS client offers only signature algorithms that OpenSSL 3's default security level refuses.
contexto = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
contexto.set_ciphers("DEFAULT:@SECLEVEL=0")
contexto.load_cert_chain(args.certificado, args.llave)
servidor = Controller(Guardar(), hostname="127.0.0.1", port=args.puerto, tls_context=contexto,
                      require_starttls=True, authenticator=autenticar, auth_require_tls=True,
                      decode_data=False)
servidor.start()
try:
    while True:
        time.sleep(3600)
finally:
    servidor.stop()
