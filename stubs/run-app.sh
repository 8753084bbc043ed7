#!/usr/bin/env bash
# Starts the app on the phone stand-in against the portal stand-in on this machine:
#   bash stubs/run-app.sh [STATE_FILE]
set -e
cd "$(dirname "$0")/.."
PORT=${PORT:-5080}
dotnet build stubs/PortalServer -v q -nologo
dotnet build stubs/PhoneHost -v q -nologo
dotnet run --no-build --project stubs/PortalServer -- --urls "http://127.0.0.1:$PORT" > "${TMPDIR:-/tmp}/melvenex-portal.log" 2>&1 &
PORTAL=$!
trap 'kill $PORTAL 2>/dev/null' EXIT
until curl -sf "http://127.0.0.1:$PORT/api/health" > /dev/null; do
    kill -0 $PORTAL 2>/dev/null || { cat "${TMPDIR:-/tmp}/melvenex-portal.log"; exit 1; }
    sleep 0.5
done
MELVENEX_API_URL="http://127.0.0.1:$PORT" MELVENEX_ADMIN_URL="http://127.0.0.1:$PORT" \
    dotnet run --no-build --project stubs/PhoneHost -- "$@"
