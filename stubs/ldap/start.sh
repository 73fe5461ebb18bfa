#!/usr/bin/env bash
# Directory stand-in: starts Debian's slapd on 127.0.0.1 (port LDAP_PORT, 3890 by default) with a
# fresh database laid from seed.ldif under ad.schema, installing slapd and ldap-utils when missing.
# A slapd that an earlier run of this script started is stopped first.
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${LDAP_PORT:-3890}
dir=${TMPDIR:-/tmp}/ldap-stand-in
if [ ! -x /usr/sbin/slapd ] || ! command -v ldapsearch > /dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq slapd ldap-utils > /dev/null
fi
if [ -f "$dir/slapd.pid" ]; then
  kill "$(cat "$dir/slapd.pid")" 2> /dev/null || true
  sleep 1
fi
rm -rf "$dir"
mkdir -p "$dir/db"
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $here/ad.schema
pidfile $dir/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "dc=example,dc=org"
rootdn "cn=admin,dc=example,dc=org"
rootpw secret
directory $dir/db
CONF
/usr/sbin/slapadd -q -f "$dir/slapd.conf" -l "$here/seed.ldif"
/usr/sbin/slapd -f "$dir/slapd.conf" -h "ldap://127.0.0.1:$port/"
for i in $(seq 50); do
  ldapsearch -x -H "ldap://127.0.0.1:$port/" -b "dc=example,dc=org" -s base > /dev/null 2>&1 && exit 0
  sleep 0.2
done
echo "slapd did not answer on 127.0.0.1:$port" >&2
exit 1
