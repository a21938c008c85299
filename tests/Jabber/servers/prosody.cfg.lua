-- Prosody for tests/Jabber: the domain jabber.test served on 127.0.0.1:15222 only, plaintext on
-- loopback (no certificate), in-band registration allowed, no server-to-server, no HTTP.
-- start.sh fills in @STATE@.
run_as_root = true
pidfile = "@STATE@/prosody.pid"
data_path = "@STATE@/data"
certificates = "@STATE@/certs"
log = { info = "@STATE@/prosody.log"; error = "@STATE@/prosody.err" }

interfaces = { "127.0.0.1" }
c2s_ports = { 15222 }
c2s_direct_tls_ports = { }
s2s_ports = { }
local_interfaces = { "127.0.0.1" }

modules_enabled = { "roster"; "saslauth"; "disco"; "private"; "vcard"; "register"; "ping"; "posix" }
modules_disabled = { "s2s"; "offline"; "tls" }

authentication = "internal_hashed"
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
allow_registration = true
min_seconds_between_registrations = 0
storage = "internal"

VirtualHost "jabber.test"
