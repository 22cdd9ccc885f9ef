"""Local SMTP server for runs and tests (Debian's python3-aiosmtpd): port 10025 with STARTTLS offered
and port 10465 with implicit TLS, AUTH PLAIN/LOGIN for one user, every mail delivered into that
user's Maildir, so that what the library sends can then be received over IMAP and POP3."""
import mailbox
import signal
import ssl
import sys

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

maildir, cert, key, user, password = sys.argv[1:6]


def authenticator(server, session, envelope, mechanism, auth_data):
    ok = isinstance(auth_data, LoginPassword) and auth_data.login.decode() == user and auth_data.password.decode() == password
    return AuthResult(success=ok, handled=False)


class Delivery:
    async def handle_DATA(self, server, session, envelope):
        mailbox.Maildir(maildir, create=True).add(envelope.original_content or envelope.content)
        return '250 Message accepted for delivery'


context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.load_cert_chain(cert, key)
common = dict(hostname='127.0.0.1', authenticator=authenticator, auth_require_tls=False)
servers = [Controller(Delivery(), port=10025, tls_context=context, **common),
           Controller(Delivery(), port=10465, ssl_context=context, **common)]
for s in servers:
    s.start()
signal.sigwait({signal.SIGTERM, signal.SIGINT})
for s in servers:
    s.stop()
