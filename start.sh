#!/usr/bin/env bash
# Starts the program: the practice server stand-in in the background on a free loopback port,
# and the app on the device stand-in in the foreground (pass --phone for a phone).
set -euo pipefail
cd "$(dirname "$0")"
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
dotnet build -v q -nologo stubs/Server/Server.csproj >/dev/null
dotnet build -v q -nologo stubs/Device/Device.csproj >/dev/null
dotnet run --no-build --project stubs/Server -- "$port" >/dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 2
mkdir -p "$HOME/Documents"
export ELLERA_CLOUD_URL="wss://127.0.0.1:$port/mobile"
export ELLERA_STAGING_URL="wss://127.0.0.1:$port/staging/mobile"
dotnet run --no-build --project stubs/Device -- "$@"
