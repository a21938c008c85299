#!/usr/bin/env bash
# Starts the test XMPP server of tests/Jabber on 127.0.0.1:15222 unless it already runs:
# prosody with the domain jabber.test and the users alice, bob and christine (whose bind answer
# is 128 bytes long), who share one password made at the first start and kept in <state>/password.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=${MAILCLIENT_TEST_XMPP:-/tmp/mailclient-test-xmpp}
mkdir -p "$state/data" "$state/certs"

if [ ! -s "$state/password" ]; then
  head -c 12 /dev/urandom | od -An -tx1 | tr -d ' \n' > "$state/password"
fi
password=$(cat "$state/password")

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

sed -e "s#@STATE@#$state#g" "$here/prosody.cfg.lua" > "$state/prosody.cfg.lua"
for u in alice bob christine; do
  prosodyctl --config "$state/prosody.cfg.lua" register "$u" jabber.test "$password" >/dev/null
done
if ! listening 15222; then
  prosody --config "$state/prosody.cfg.lua" -D
fi
for i in $(seq 50); do
  listening 15222 && exit 0
  sleep 0.2
done
echo "test XMPP server did not start; see $state/prosody.*" >&2
exit 1
