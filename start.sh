#!/usr/bin/env bash
# The start: builds the app, starts the stand-in server (stubs/Server) on 127.0.0.1 in the background and runs
# the console device (stubs/Device) with the settings pointing at it.
#   bash start.sh                 commands from the keyboard
#   bash start.sh --script FILE   commands from FILE; prints each screen and exits
# OBRERO_DATA keeps the app's data folder between runs (a new empty one otherwise).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Server -v q -nologo -clp:NoSummary >&2
dotnet build stubs/Device -v q -nologo -clp:NoSummary >&2
port=${OBRERO_PORT:-$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])')}
sos=(--sos-urls "http://127.0.0.1:7176")   # the SOS service's port is fixed in the app; skipped while another run holds it
(exec 3<>/dev/tcp/127.0.0.1/7176) 2>/dev/null && sos=()
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$port" "${sos[@]}" >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do
  kill -0 $server 2>/dev/null || { echo "start.sh: the stand-in server stopped at its start (its message is above)" >&2; exit 1; }
  sleep 0.2
done
export OBRERO_SERVER_URL="http://127.0.0.1:$port" OBRERO_DRATABEX_URL="http://127.0.0.1:$port" OBRERO_SOS_HOST=127.0.0.1
dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$@"
