#!/usr/bin/env bash
# Gives the print previews of tests/Dialogs a printer: Mono lays pages out only for an installed
# printer (CUPS). Starts cupsd (localhost:631 and its socket only) unless it runs, and adds the
# queue "Preview" (printing to /dev/null) unless it exists.
set -eu
here=$(cd "$(dirname "$0")" && pwd)

# The queue prints to a file device.
grep -q '^FileDevice Yes' /etc/cups/cups-files.conf || sed -i 's/^#\?FileDevice .*/FileDevice Yes/' /etc/cups/cups-files.conf
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 50); do
  lpstat -r >/dev/null 2>&1 && break
  sleep 0.2
done
if ! lpstat -p Preview >/dev/null 2>&1; then
  lpadmin -p Preview -E -v file:///dev/null -P "$here/preview.ppd" 2>/dev/null
  lpadmin -d Preview
fi
lpstat -p Preview >/dev/null
