#!/bin/bash
# Stand-in for Windows sign-in, the signed-in Windows account that a trusted SQL Server connection
# presents: Mono's SqlClient asks Kerberos (GSSAPI) for that account's ticket instead, so this
# machine gets a Kerberos realm of its own. Idempotent:
#   signin.sh start   writes the realm's configuration (/etc/krb5.conf, /etc/krb5kdc/kdc.conf),
#                     creates the realm and the principals of the signed-in user and of the SQL
#                     Server name SqlClient asks for (MSSQLSvc/localhost), starts the KDC on
#                     127.0.0.1:88, signs the user in (kinit, from a keytab), and makes the
#                     PostgreSQL login this account maps to: the TDS stand-in signs a Windows
#                     login in as it (its setting "windows account" names it) over PostgreSQL's
#                     Unix socket, which lets this account in (peer); over TCP its password,
#                     random, is asked as for every login. A trust line an earlier run added to
#                     pg_hba.conf is removed.
set -e
here=$(cd "$(dirname "$0")" && pwd)
[ "$1" = start ] || { echo "usage: $0 start" >&2; exit 2; }
realm=SIGNIN.LOCAL
user=$(id -un)
keytab=/etc/krb5kdc/$user.keytab
cat > /etc/krb5.conf <<EOF
[libdefaults]
    default_realm = $realm
    dns_lookup_kdc = false
    dns_lookup_realm = false
    rdns = false
[realms]
    $realm = {
        kdc = 127.0.0.1
    }
EOF
mkdir -p /etc/krb5kdc
cat > /etc/krb5kdc/kdc.conf <<EOF
[kdcdefaults]
    kdc_listen = 127.0.0.1:88
    kdc_tcp_listen = 127.0.0.1:88
[realms]
    $realm = {
        database_name = /var/lib/krb5kdc/principal
        key_stash_file = /etc/krb5kdc/stash
        max_life = 24h 0m 0s
    }
EOF
[ -e /var/lib/krb5kdc/principal ] || kdb5_util create -s -r $realm -P "$(head -c 24 /dev/urandom | base64)" >/dev/null
for p in "$user" MSSQLSvc/localhost; do
    kadmin.local -q "getprinc $p" 2>/dev/null | grep -q '^Principal:' || kadmin.local -q "addprinc -randkey $p" >/dev/null 2>&1
done
[ -e "$keytab" ] || kadmin.local -q "ktadd -k $keytab $user" >/dev/null
pgrep -x krb5kdc >/dev/null || krb5kdc
kinit -k -t "$keytab" "$user"
bash "$here/pgserver.sh" start
bash "$here/pgserver.sh" login "$user" "$(head -c 24 /dev/urandom | base64)"
hba=$(runuser -u postgres -- psql -tAc 'SHOW hba_file')
line="host all $user 127.0.0.1/32 trust"
! grep -qxF "$line" "$hba" || { sed -i "\\|^$line\$|d" "$hba"; runuser -u postgres -- psql -qc 'SELECT pg_reload_conf()' >/dev/null; }
