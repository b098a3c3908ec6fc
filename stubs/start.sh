#!/usr/bin/env bash
# Stand-in for a nopCommerce installation with Lexware Office: starts the Lexware API stand-in and the admin host (stubs/Host) on 127.0.0.1;
# Ctrl+C stops both. HOST_URL and LEXWARE_URL change the addresses.
set -e
cd "$(dirname "$0")/.."
ROOT=$PWD
HOST_URL=${HOST_URL:-http://127.0.0.1:5080}
LEXWARE_URL=${LEXWARE_URL:-http://127.0.0.1:5081}
QUIET=--Logging:LogLevel:Microsoft.AspNetCore=Warning

dotnet build "$ROOT/stubs/Host/Host.csproj" -v q -nologo
dotnet build "$ROOT/stubs/LexwareApi/LexwareApi.csproj" -v q -nologo

(cd "$ROOT/stubs/LexwareApi" && exec dotnet bin/Debug/net10.0/LexwareApi.dll --urls "$LEXWARE_URL" --ApiKey test-api-key $QUIET) &
LEXWARE_PID=$!
(cd "$ROOT/stubs/Host" && LEXWARE_API_URL="$LEXWARE_URL/" ASPNETCORE_ENVIRONMENT=Development \
    exec dotnet bin/Debug/net10.0/Host.dll --urls "$HOST_URL" $QUIET) &
HOST_PID=$!
trap 'kill $HOST_PID $LEXWARE_PID 2>/dev/null; wait' INT TERM EXIT

until curl -s -o /dev/null "$HOST_URL/"; do
    kill -0 $HOST_PID 2>/dev/null || exit 1
    sleep 1
done
echo
echo "Admin: $HOST_URL/   (Lexware Office API stand-in: $LEXWARE_URL/, API key test-api-key)   Ctrl+C stops both."
wait
