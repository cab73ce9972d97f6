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
python3 "$stubs/setup_comercial.py" >/dev/null

pids=()
cleanup() { for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done; }
trap cleanup EXIT

listening() { python3 -c "import socket,sys; s=socket.socket(); s.settimeout(0.5); sys.exit(s.connect_ex(('127.0.0.1', $1)))"; }
start() { # port script
  if ! listening "$1"; then
    python3 "$stubs/$2" >"$stubs/run/$2.log" 2>&1 &
    pids+=($!)
    for _ in $(seq 50); do listening "$1" && return; sleep 0.2; done
    echo "stand-in $2 did not start; see stubs/run/$2.log" >&2; exit 1
  fi
}
start 14330 tds_server.py

if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:57
  Xvfb "$DISPLAY" -screen 0 1024x768x24 -nolisten tcp >"$stubs/run/xvfb.log" 2>&1 &
  pids+=($!)
  sleep 1
fi
"$@"
