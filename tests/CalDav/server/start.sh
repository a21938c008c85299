#!/usr/bin/env bash
# Starts the radicale of tests/CalDav on 127.0.0.1:5232 unless it already runs, its calendars in a
# temporary folder. Users c1..c9, c21, c22 share one password, made at the first start and kept in
# <state>/password.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=${MAILCLIENT_TEST_CALDAV:-/tmp/mailclient-test-caldav}
mkdir -p "$state/collections"

if [ ! -s "$state/password" ]; then
  head -c 12 /dev/urandom | od -An -tx1 | tr -d ' \n' > "$state/password"
fi
password=$(cat "$state/password")
: > "$state/users"
for u in c1 c2 c3 c4 c5 c6 c7 c8 c9 c21 c22; do echo "$u:$password" >> "$state/users"; done

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! listening 5232; then
  sed -e "s#@STATE@#$state#g" "$here/radicale.conf" > "$state/config"
  nohup radicale --config "$state/config" > "$state/radicale.log" 2>&1 &
fi
for i in $(seq 50); do
  listening 5232 && exit 0
  sleep 0.2
done
echo "radicale did not start; see $state/radicale.log" >&2
exit 1
