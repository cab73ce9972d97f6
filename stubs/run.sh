#!/usr/bin/env bash
# Runs a command with the stand-ins of the hosts that can't run here (see README): builds the
# regedit stand-in, lays out the accounting system's installation (setup_comercial.py), makes the
# sign-in stand-in's certificate and has Mono trust it, starts the SQL Server, store API and sign-in
# stand-ins on loopback, a display (Xvfb, 1024x768) when none is set, then runs the command.
# The stand-ins it started stop when the command ends.
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$stubs/bin" "$stubs/run"
if [ ! -f "$stubs/bin/regedit.exe" ] || [ "$stubs/regedit/regedit.cs" -nt "$stubs/bin/regedit.exe" ]; then
  mcs -nologo -out:"$stubs/bin/regedit.exe" "$stubs/regedit/regedit.cs"
fi
export PATH="$stubs/path:$PATH" MONO_IOMAP=all
if [ ! -f "$stubs/bin/store/StoreStandIn.exe" ] || [ -n "$(find "$stubs/store" "$stubs/../002_MarketplaceSchemas/src" -name '*.cs' -newer "$stubs/bin/store/StoreStandIn.exe")" ]; then
  dotnet build -nologo -v q "$stubs/store/StoreStandIn.csproj" -o "$stubs/bin/store" >"$stubs/run/store-build.log" || { cat "$stubs/run/store-build.log"; exit 1; }
fi
[ -f "$stubs/run/store_data.json" ] || cp "$stubs/store_data.json" "$stubs/run/store_data.json"
export STORE_DATA="$stubs/run/store_data.json"
if [ ! -f "$stubs/run/signin.pem" ]; then
  ( cd "$stubs/run"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Sign-in stand-in CA" -keyout ca.key -out ca.crt \
      -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign"
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout signin.key -out signin.csr
    printf "subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n" >signin.ext
    openssl x509 -req -in signin.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile signin.ext -out signin.crt
    cat signin.crt signin.key >signin.pem ) 2>/dev/null
fi
# Mono trusts the CA from its user store, which holds only the last CA synced (another checkout may
# have made its own under the same name); a second sync settles a CA that replaces one of that name.
for _ in 1 2; do cert-sync --quiet --user "$stubs/run/ca.crt" >/dev/null; done
python3 "$stubs/setup_comercial.py" >/dev/null

pids=()
cleanup() { for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done; }
trap cleanup EXIT

listening() { python3 -c "import socket,sys; s=socket.socket(); s.settimeout(0.5); sys.exit(s.connect_ex(('127.0.0.1', $1)))"; }
start() { # port name command...
  local port="$1" name="$2"; shift 2
  if ! listening "$port"; then
    "$@" >"$stubs/run/$name.log" 2>&1 &
    pids+=($!)
    for _ in $(seq 100); do listening "$port" && return; sleep 0.2; done
    echo "stand-in $name did not start; see stubs/run/$name.log" >&2; exit 1
  fi
}
start 14330 tds_server python3 "$stubs/tds_server.py"
start 8085 store mono "$stubs/bin/store/StoreStandIn.exe" "$STORE_DATA"
start 8443 signin python3 "$stubs/signin_server.py" "$stubs/run/signin.pem"

if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:57
  Xvfb "$DISPLAY" -screen 0 1024x768x24 -nolisten tcp >"$stubs/run/xvfb.log" 2>&1 &
  pids+=($!)
  sleep 1
fi
"$@"
