#!/usr/bin/env bash
# Starts the app on the device stand-in, against the REST server stand-in and the SFTP server on this machine.
# Usage: ./start.sh [device-data-folder]   (commands on standard input, see README)
set -euo pipefail
cd "$(dirname "$0")"
port=${OPTIMIZE_SERVER_PORT:-8001}
dotnet build Optimize.sln -v q -nologo >&2
export OPTIMIZE_SERVER_URL="http://127.0.0.1:$port/"
export OPTIMIZE_SFTP_HOST=127.0.0.1 OPTIMIZE_SFTP_USER=${OPTIMIZE_SFTP_USER:-optimize} OPTIMIZE_SFTP_PASSWORD=${OPTIMIZE_SFTP_PASSWORD:-Optimize-sftp-2026}
bash stubs/sftp-server.sh >&2
dotnet stubs/Server/bin/Debug/net10.0/Optimize.Server.dll --urls "http://127.0.0.1:$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$port/"; do sleep 0.2; done
dotnet stubs/Device/bin/Debug/net10.0/Device.dll "${1:-device-data}"
