#!/bin/bash
# Starts the servers that tests/SslSshProxyTests.cs needs, all on 127.0.0.1; installs nothing
# (openssh-server, tinyproxy and openssl come from the install step). Run as root.
#   .ci/services-ssl-ssh-proxy.sh [start|stop]      (default start; a second start reuses what runs)
# It writes the variables below to $SSLSSH_DIR/env (a file of `export` lines: source it) and prints them.
# Ports may be chosen by setting the variables before the call.
#   SSLSSH_DIR         state directory (default /tmp/sslsshproxy)
#   SSLTEST_HOST       127.0.0.1
#   SSLTEST_PORT       a second PostgreSQL 15 cluster with ssl=on (default 54330); only hostssl
#                      connections with a client certificate signed by the CA (clientcert=verify-ca)
#   SSLTEST_USER, SSLTEST_PASSWORD   its superuser (postgres / devpass), scram-sha-256
#   SSLTEST_CA         PEM file of the self-signed CA that signed the server and client certificates
#   SSLTEST_CERT, SSLTEST_KEY        client certificate (PEM) and its key (PEM, PKCS#1 "RSA PRIVATE KEY")
#   SSLTEST_KEY_PKCS8  the same key as PKCS#8 "PRIVATE KEY"
#   SSLTEST_WRONG_CA   PEM file of another self-signed CA (signed nothing)
#   SSHTEST_HOST       127.0.0.1
#   SSHTEST_PORT       sshd (default 54322), local forwarding allowed, ssh-rsa and the CBC ciphers on
#   SSHTEST_USER, SSHTEST_PASSWORD   a local user (sshtest / sshpass) with a password
#   SSHTEST_KEY        a PEM RSA private key (no passphrase) whose public key is authorized for that user
#   SSHTEST_KEY_ENCRYPTED  a second authorized PEM RSA key, encrypted (AES-128-CBC, as ssh-keygen -m PEM -N
#                      writes it) with the passphrase SSHTEST_KEY_PASSPHRASE (keypass)
#   SSHTEST_STOCK_PORT a second sshd with OpenSSH's default algorithms and only an Ed25519 host key
#                      (default 54324), same user and password, also keyboard-interactive (PAM)
#   PROXYTEST_HOST     127.0.0.1
#   PROXYTEST_PORT     tinyproxy, an HTTP CONNECT proxy (default 54323)
#   PROXYTEST_AUTH_PORT a second tinyproxy that wants Basic authentication (default 54325) with
#   PROXYTEST_USER, PROXYTEST_PASSWORD (proxyuser / proxypass)
set -e
D=${SSLSSH_DIR:-/tmp/sslsshproxy}
PGBIN=/usr/lib/postgresql/15/bin
SSLTEST_PORT=${SSLTEST_PORT:-54330}
SSHTEST_PORT=${SSHTEST_PORT:-54322}
SSHTEST_STOCK_PORT=${SSHTEST_STOCK_PORT:-54324}
PROXYTEST_PORT=${PROXYTEST_PORT:-54323}
PROXYTEST_AUTH_PORT=${PROXYTEST_AUTH_PORT:-54325}
PROXYTEST_USER=${PROXYTEST_USER:-proxyuser}
PROXYTEST_PASSWORD=${PROXYTEST_PASSWORD:-proxypass}
SSHTEST_USER=${SSHTEST_USER:-sshtest}
SSHTEST_PASSWORD=${SSHTEST_PASSWORD:-sshpass}
SSHTEST_KEY_PASSPHRASE=${SSHTEST_KEY_PASSPHRASE:-keypass}
PGPASS=${SSLTEST_PASSWORD:-devpass}

if [ "$1" = stop ]; then
  [ -f "$D/pg/postmaster.pid" ] && su postgres -c "$PGBIN/pg_ctl -D $D/pg -m fast stop" || true
  for p in sshd sshd_stock tinyproxy tinyproxy_auth; do [ -f "$D/$p.pid" ] && kill "$(cat "$D/$p.pid")" 2>/dev/null || true; rm -f "$D/$p.pid"; done
  exit 0
fi

mkdir -p "$D"
chmod 755 "$D"
cd "$D"

# certificates: CA, server (localhost / 127.0.0.1), client, and an unrelated CA
if [ ! -f client.key ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj /CN=sslssh-test-ca 2>/dev/null
  openssl req -x509 -newkey rsa:2048 -nodes -keyout wrongca.key -out wrongca.crt -days 3650 -subj /CN=sslssh-wrong-ca 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj /CN=localhost 2>/dev/null
  printf 'subjectAltName=DNS:localhost,IP:127.0.0.1\n' > server.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 3650 -extfile server.ext 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout client.pk8 -out client.csr -subj /CN=postgres 2>/dev/null
  openssl x509 -req -in client.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out client.crt -days 3650 2>/dev/null
  openssl rsa -in client.pk8 -traditional -out client.key 2>/dev/null
  chmod 644 ca.crt wrongca.crt client.crt client.key client.pk8
fi

# (1) PostgreSQL 15 with ssl=on
if [ ! -f pg/PG_VERSION ]; then
  mkdir -p pg pgcfg
  chown postgres pg pgcfg
  echo "$PGPASS" > pgcfg/pw
  cp server.crt server.key ca.crt pgcfg/
  chown postgres pgcfg/*
  chmod 600 pgcfg/server.key pgcfg/pw
  su postgres -c "$PGBIN/initdb -D $D/pg -U postgres --auth=scram-sha-256 --pwfile=$D/pgcfg/pw" >/dev/null
  cat > pg/pg_hba.conf <<EOF
hostssl all all 127.0.0.1/32 scram-sha-256 clientcert=verify-ca
EOF
  cat >> pg/postgresql.conf <<EOF
ssl = on
ssl_cert_file = '$D/pgcfg/server.crt'
ssl_key_file = '$D/pgcfg/server.key'
ssl_ca_file = '$D/pgcfg/ca.crt'
EOF
fi
if ! su postgres -c "$PGBIN/pg_ctl -D $D/pg status" >/dev/null 2>&1; then
  su postgres -c "$PGBIN/pg_ctl -D $D/pg -l $D/pgcfg/log -w -o '-p $SSLTEST_PORT -c listen_addresses=127.0.0.1 -c unix_socket_directories=$D/pgcfg' start" >/dev/null
fi

# (2) sshd with a password user and an authorized RSA key
id "$SSHTEST_USER" >/dev/null 2>&1 || useradd -m -s /bin/bash "$SSHTEST_USER"
echo "$SSHTEST_USER:$SSHTEST_PASSWORD" | chpasswd
if [ ! -f ssh_client_rsa ]; then
  ssh-keygen -q -t rsa -b 2048 -m PEM -N "" -f ssh_host_rsa_key
  ssh-keygen -q -t rsa -b 2048 -m PEM -N "" -f ssh_client_rsa
  cp ssh_client_rsa.pub authorized_keys
  chmod 644 authorized_keys ssh_client_rsa
fi
if [ ! -f ssh_client_rsa_encrypted ]; then
  ssh-keygen -q -t rsa -b 2048 -m PEM -N "$SSHTEST_KEY_PASSPHRASE" -f ssh_client_rsa_encrypted
  chmod 644 ssh_client_rsa_encrypted
fi
grep -qF "$(cat ssh_client_rsa_encrypted.pub)" authorized_keys || cat ssh_client_rsa_encrypted.pub >> authorized_keys
cat > sshd_config <<EOF
Port $SSHTEST_PORT
ListenAddress 127.0.0.1
HostKey $D/ssh_host_rsa_key
PidFile $D/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication yes
AuthorizedKeysFile $D/authorized_keys
StrictModes no
AllowTcpForwarding yes
HostKeyAlgorithms +ssh-rsa
PubkeyAcceptedAlgorithms +ssh-rsa
Ciphers +aes128-cbc,aes192-cbc,aes256-cbc,3des-cbc
LogLevel VERBOSE
# small, so that long sessions of the tests also go through re-keying
RekeyLimit 32K
KexAlgorithms +diffie-hellman-group14-sha1,diffie-hellman-group-exchange-sha1,diffie-hellman-group1-sha1
EOF
mkdir -p /run/sshd
if ! { [ -f sshd.pid ] && kill -0 "$(cat sshd.pid)" 2>/dev/null; }; then
  /usr/sbin/sshd -f "$D/sshd_config" -E "$D/sshd.log"
fi

[ -f ssh_host_ed25519_key ] || ssh-keygen -q -t ed25519 -N "" -f ssh_host_ed25519_key
cat > sshd_stock_config <<EOF
Port $SSHTEST_STOCK_PORT
ListenAddress 127.0.0.1
HostKey $D/ssh_host_ed25519_key
PidFile $D/sshd_stock.pid
UsePAM yes
PasswordAuthentication yes
KbdInteractiveAuthentication yes
AllowTcpForwarding yes
LogLevel VERBOSE
EOF
if ! { [ -f sshd_stock.pid ] && kill -0 "$(cat sshd_stock.pid)" 2>/dev/null; }; then
  /usr/sbin/sshd -f "$D/sshd_stock_config" -E "$D/sshd_stock.log"
fi

# (3) HTTP CONNECT proxy
cat > tinyproxy.conf <<EOF
User nobody
Group nogroup
Port $PROXYTEST_PORT
Listen 127.0.0.1
Timeout 600
Allow 127.0.0.1
PidFile "$D/tinyproxy.pid"
LogFile "$D/tinyproxy.log"
LogLevel Warning
MaxClients 50
EOF
sed -e "s/^Port .*/Port $PROXYTEST_AUTH_PORT/" -e "s/tinyproxy\./tinyproxy_auth./g" tinyproxy.conf > tinyproxy_auth.conf
echo "BasicAuth $PROXYTEST_USER $PROXYTEST_PASSWORD" >> tinyproxy_auth.conf
for p in tinyproxy tinyproxy_auth; do
  touch $p.log $p.pid
  chown nobody $p.log $p.pid
  if ! { [ -s $p.pid ] && kill -0 "$(cat $p.pid)" 2>/dev/null; }; then
    tinyproxy -c "$D/$p.conf"
  fi
done

for i in $(seq 1 50); do
  (exec 3<>/dev/tcp/127.0.0.1/$SSHTEST_PORT) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/$PROXYTEST_PORT) 2>/dev/null && break
  sleep 0.1
done

cat > env <<EOF
export SSLTEST_HOST=127.0.0.1
export SSLTEST_PORT=$SSLTEST_PORT
export SSLTEST_USER=postgres
export SSLTEST_PASSWORD=$PGPASS
export SSLTEST_CA=$D/ca.crt
export SSLTEST_CERT=$D/client.crt
export SSLTEST_KEY=$D/client.key
export SSLTEST_KEY_PKCS8=$D/client.pk8
export SSLTEST_WRONG_CA=$D/wrongca.crt
export SSHTEST_HOST=127.0.0.1
export SSHTEST_PORT=$SSHTEST_PORT
export SSHTEST_USER=$SSHTEST_USER
export SSHTEST_PASSWORD=$SSHTEST_PASSWORD
export SSHTEST_KEY=$D/ssh_client_rsa
export SSHTEST_KEY_ENCRYPTED=$D/ssh_client_rsa_encrypted
export SSHTEST_KEY_PASSPHRASE=$SSHTEST_KEY_PASSPHRASE
export SSHTEST_STOCK_PORT=$SSHTEST_STOCK_PORT
export PROXYTEST_HOST=127.0.0.1
export PROXYTEST_PORT=$PROXYTEST_PORT
export PROXYTEST_AUTH_PORT=$PROXYTEST_AUTH_PORT
export PROXYTEST_USER=$PROXYTEST_USER
export PROXYTEST_PASSWORD=$PROXYTEST_PASSWORD
EOF
cat env
