#!/usr/bin/env bash
# Installs what is missing (Debian packages), starts a throwaway PostgreSQL 15 cluster on 127.0.0.1
# (and, where the script exists, the SSL/SSH/proxy test hosts), builds the program and runs the tests
# under Mono and Xvfb, then stops the servers. Usage: bash scripts/test.sh
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$PWD

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need+=(postgresql)
command -v sshd >/dev/null || [ -x /usr/sbin/sshd ] || need+=(openssh-server)
command -v tinyproxy >/dev/null || [ -x /usr/bin/tinyproxy ] || need+=(tinyproxy)
command -v openssl >/dev/null || need+=(openssl)
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends "${need[@]}" >/dev/null
fi

SSLSSH_DIR=
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
WORK=$(mktemp -d /tmp/dctest.XXXXXX)
chmod 755 "$WORK"
export PGTEST_HOST=127.0.0.1
export PGTEST_PORT=${PGTEST_PORT:-$((20000 + RANDOM % 20000))}
export PGTEST_USER=postgres
export PGTEST_PASSWORD=pw$RANDOM$RANDOM
AS_PG=()
if [ "$(id -u)" = 0 ]; then chown postgres "$WORK"; AS_PG=(runuser -u postgres --); fi

cleanup() {
  set +e
  [ -f "$SSLSSH_DIR/env" ] && bash .ci/services-ssl-ssh-proxy.sh stop >/dev/null 2>&1
  "${AS_PG[@]}" "$PGBIN/pg_ctl" -D "$WORK/data" -m immediate stop >/dev/null 2>&1
  rm -rf "$WORK"
}
trap cleanup EXIT

echo "$PGTEST_PASSWORD" > "$WORK/pw"; chmod 644 "$WORK/pw"
"${AS_PG[@]}" "$PGBIN/initdb" -D "$WORK/data" -U postgres --auth=scram-sha-256 --pwfile="$WORK/pw" >/dev/null
"${AS_PG[@]}" "$PGBIN/pg_ctl" -D "$WORK/data" -l "$WORK/pg.log" -w \
  -o "-p $PGTEST_PORT -c listen_addresses=127.0.0.1 -c unix_socket_directories=$WORK -c max_connections=200" start >/dev/null

# The SSL cluster, the sshd and the HTTP proxy of the SSL/SSH/proxy tests (ports near the cluster's).
export SSLSSH_DIR=$WORK/sslssh SSLTEST_PORT=$((PGTEST_PORT + 1)) SSHTEST_PORT=$((PGTEST_PORT + 2)) \
  SSHTEST_STOCK_PORT=$((PGTEST_PORT + 3)) PROXYTEST_PORT=$((PGTEST_PORT + 4)) PROXYTEST_AUTH_PORT=$((PGTEST_PORT + 5))
bash .ci/services-ssl-ssh-proxy.sh >/dev/null
. "$SSLSSH_DIR/env"

export MONO_IOMAP=all
dotnet build DataCompare.csproj -nologo -v q
xvfb-run -a dotnet test tests/Tests.csproj -nologo
