#!/usr/bin/env bash
# Stand-in of the outside web for these machines: runs COMMAND in a network namespace with only
# loopback, whose hosts file points every host folder of CONTENT, the whois servers the code dials
# (<tld>.whois-servers.net for each file in CONTENT/whois/, and whois.iana.org) at 127.0.0.1, where
# stubs/web serves CONTENT over HTTP, HTTPS (a CA made for the run, trusted by Mono for the run
# only) and whois. Returns COMMAND's exit status. Needs root, iproute2, openssl and mono.
# Usage: stubs/web.sh CONTENT COMMAND...
set -euo pipefail
content=$(cd "$1" && pwd); shift
here=$(cd "$(dirname "$0")" && pwd)
exe=$here/web/bin/Debug/net48/WebStandIn.exe
[ -f "$exe" ] || dotnet build -nologo -v q "$here/web/WebStandIn.csproj" >&2

name=checker-web-$$
work=$(mktemp -d)
pid=
cleanup() {
  [ -z "$pid" ] || kill "$pid" 2>/dev/null || true
  ip netns del "$name" 2>/dev/null || true
  rm -rf "/etc/netns/$name" "$work"
}
trap cleanup EXIT

hosts=$(cd "$content" && for d in */; do d=${d%/}; [ "$d" = whois ] || echo "$d"; done)
whois_hosts=whois.iana.org
if [ -d "$content/whois" ]; then
  for f in "$content"/whois/*; do whois_hosts="$whois_hosts ${f##*.}.whois-servers.net"; done
fi
mkdir -p "/etc/netns/$name"
{ echo "127.0.0.1 localhost"; for h in $hosts $whois_hosts; do echo "127.0.0.1 $h"; done; } > "/etc/netns/$name/hosts"

# One certificate naming every host folder, signed by a CA made for this run
san=$(for h in $hosts; do printf 'DNS:%s,' "$h"; done)
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=checker-web-ca -keyout "$work/ca.key" -out "$work/ca.pem" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj /CN=checker-web -keyout "$work/site.key" -out "$work/site.csr" 2>/dev/null
printf 'subjectAltName=%s\n' "${san%,}" > "$work/ext"
openssl x509 -req -days 2 -in "$work/site.csr" -CA "$work/ca.pem" -CAkey "$work/ca.key" -CAcreateserial -extfile "$work/ext" -out "$work/site.pem" 2>/dev/null
# Mono can't read openssl 3's default PKCS#12
openssl pkcs12 -export -legacy -in "$work/site.pem" -inkey "$work/site.key" -passout pass:web -out "$work/site.pfx"
export XDG_CONFIG_HOME=$work/config
cert-sync --quiet --user "$work/ca.pem" >/dev/null

ip netns add "$name"
ip netns exec "$name" ip link set lo up
ip netns exec "$name" mono "$exe" "$content" "$work/site.pfx" web > "$work/web.log" 2>&1 &
pid=$!
for _ in $(seq 100); do grep -q ready "$work/web.log" 2>/dev/null && break; sleep 0.1; done
grep -q ready "$work/web.log" || { cat "$work/web.log" >&2; exit 1; }

set +e
ip netns exec "$name" "$@"
rc=$?
exit $rc
