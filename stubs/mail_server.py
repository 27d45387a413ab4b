#!/usr/bin/python3
"""Stand-in for the mail server that sends the reports (the real one can't be had here).

Usage: /usr/bin/python3 -u mail_server.py   (Debian's python3-aiosmtpd; port 587 needs root)
Listens on 127.0.0.1:587 with STARTTLS (TLS 1.0 allowed, as Mono's SmtpClient needs it),
accepts any login, and prints each message it receives: recipients, subject and decoded body.
On first start it makes a self-signed certificate for localhost in ~/.config/sellatra-mail and
trusts it for Mono with cert-sync --user; the program's mail server setting is then "localhost".
"""
import email, email.header, logging, os, ssl, subprocess, time, warnings
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

warnings.simplefilter("ignore")  # ssl's and aiosmtpd's deprecation notes
logging.disable(logging.WARNING)

# One certificate a user, kept outside the checkout: cert-sync drops a trusted certificate of the
# same name when another one is added.
folder = os.path.expanduser("~/.config/sellatra-mail")
cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
if not os.path.exists(cert):
    os.makedirs(folder, exist_ok=True)
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                    "-keyout", key, "-out", cert, "-subj", "/CN=localhost",
                    "-addext", "subjectAltName=DNS:localhost,IP:127.0.0.1"], check=True, capture_output=True)
    subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.minimum_version = ssl.TLSVersion.TLSv1
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.load_cert_chain(cert, key)


class Printer:
    async def handle_DATA(self, server, session, envelope):
        message = email.message_from_bytes(envelope.content)
        print("To: " + ", ".join(envelope.rcpt_tos))
        print("Subject: " + str(email.header.make_header(email.header.decode_header(message["Subject"]))))
        for part in message.walk():
            if not part.is_multipart():
                print(part.get_payload(decode=True).decode(part.get_content_charset() or "utf-8"))
        print("-- end of message", flush=True)
        return "250 OK"


Controller(Printer(), hostname="127.0.0.1", port=587, tls_context=context,
           authenticator=lambda *args: AuthResult(success=True)).start()
print("mail stand-in on 127.0.0.1:587", flush=True)
while True:
    time.sleep(3600)
