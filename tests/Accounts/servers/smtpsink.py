#!/usr/bin/env python3
"""Test SMTP server for tests/Accounts: listens on 127.0.0.1, offers AUTH LOGIN and CRAM-MD5
without TLS (a wrong password gets 535), and writes each message it accepts, exactly as received after the dots are
unstuffed, to <state>/smtp/<n>.eml (with the AUTH mechanism and user, MAIL FROM and RCPT TO
in <n>.env)."""
import asyncio, hmac, os, secrets, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

state, port = sys.argv[1], int(sys.argv[2])
outdir = os.path.join(state, 'smtp')
os.makedirs(outdir, exist_ok=True)

def passwords():
    """user -> password, from the passwd file that start.sh writes for dovecot."""
    result = {}
    with open(os.path.join(state, 'passwd'), 'rb') as f:
        for line in f:
            user, password = line.rstrip(b'\n').split(b':')[:2]
            result[user] = password.replace(b'{PLAIN}', b'')
    return result

def authenticator(server, session, envelope, mechanism, auth_data):
    ok = isinstance(auth_data, LoginPassword) and passwords().get(auth_data.login) == auth_data.password
    session.auth_used = '%s %s' % (mechanism, auth_data.login.decode())
    # handled=False: aiosmtpd answers a failure with 535 itself (it sends nothing otherwise).
    return AuthResult(success=ok, handled=False)

class Handler:
    async def auth_CRAM__MD5(self, server, args):
        challenge = ('<%s.%d@127.0.0.1>' % (secrets.token_hex(8), int(time.time()))).encode()
        response = await server.challenge_auth(challenge)
        if not isinstance(response, bytes):  # the client cancelled; aiosmtpd has answered it
            return AuthResult(success=False)
        if b' ' not in response:
            return AuthResult(success=False, handled=False)
        user, digest = response.split(b' ', 1)
        password = passwords().get(user)
        ok = password is not None and hmac.compare_digest(digest, hmac.new(password, challenge, 'md5').hexdigest().encode())
        server.session.auth_used = 'CRAM-MD5 %s' % user.decode()
        return AuthResult(success=ok, handled=False)

    async def handle_DATA(self, server, session, envelope):
        n = len([f for f in os.listdir(outdir) if f.endswith('.eml')]) + 1
        with open(os.path.join(outdir, '%d.env' % n), 'w') as f:
            f.write('%s\n%s\n%s\n' % (getattr(session, 'auth_used', None), envelope.mail_from, ' '.join(envelope.rcpt_tos)))
        with open(os.path.join(outdir, '%d.eml' % n), 'wb') as f:
            f.write(envelope.original_content)
        return '250 OK'

controller = Controller(Handler(), hostname='127.0.0.1', port=port, authenticator=authenticator,
                        auth_require_tls=False, auth_exclude_mechanism=['PLAIN'], decode_data=False)
controller.start()
with open(os.path.join(state, 'smtpsink.pid'), 'w') as f:
    f.write(str(os.getpid()))
try:
    while True:
        time.sleep(3600)
finally:
    controller.stop()
