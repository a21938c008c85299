#!/usr/bin/env bash
# Starts the test mail servers of tests/Accounts on 127.0.0.1 unless they already run:
# dovecot (POP3 11110, IMAP 11143) and an aiosmtpd sink (SMTP 11025). Users u1..u6 (i1..i10
# for tests/Imap, f1..f4 for tests/Filters, s1 for tests/Shell, v1 v2 for invitations, n1 n2 for tests/Notifications) share one password, made at the first start and kept in <state>/password.
# Run as root (dovecot).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=${MAILCLIENT_TEST_SERVERS:-/tmp/mailclient-test-servers}
mkdir -p "$state/run" "$state/state" "$state/mail" "$state/home" "$state/smtp"

if [ ! -s "$state/password" ]; then
  head -c 12 /dev/urandom | od -An -tx1 | tr -d ' \n' > "$state/password"
fi
password=$(cat "$state/password")
: > "$state/passwd"
users="u1 u2 u3 u4 u5 u6 i1 i2 i3 i4 i5 i6 i7 i8 i9 i10 f1 f2 f3 f4 s1 v1 v2 n1 n2"
for u in $users; do echo "$u:{PLAIN}$password" >> "$state/passwd"; done

# Dovecot refuses to run mail processes as root: the mail then belongs to "nobody".
if [ "$(id -u)" = 0 ]; then muid=$(id -u nobody); mgid=$(id -g nobody); else muid=$(id -u); mgid=$(id -g); fi
for u in $users; do mkdir -p "$state/mail/$u/new" "$state/mail/$u/cur" "$state/mail/$u/tmp" "$state/home/$u"; done
chown -R "$muid:$mgid" "$state/mail" "$state/home"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

conf=$(sed -e "s#@STATE@#$state#g" -e "s#@UID@#$muid#g" -e "s#@GID@#$mgid#g" "$here/dovecot.conf")
if ! listening 11110; then
  printf '%s\n' "$conf" > "$state/dovecot.conf"
  dovecot -c "$state/dovecot.conf"
elif [ "$conf" != "$(cat "$state/dovecot.conf")" ]; then
  # A running dovecot takes a changed configuration without a restart.
  printf '%s\n' "$conf" > "$state/dovecot.conf"
  dovecot -c "$state/dovecot.conf" reload
fi
if ! listening 11025; then
  nohup /usr/bin/python3 "$here/smtpsink.py" "$state" 11025 > "$state/smtpsink.log" 2>&1 &
fi
for i in $(seq 50); do
  listening 11110 && listening 11143 && listening 11025 && exit 0
  sleep 0.2
done
echo "test mail servers did not start; see $state/*.log" >&2
exit 1
