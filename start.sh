#!/usr/bin/env bash
# Starts the barcode server stand-in on 127.0.0.1 and the app in the phone stand-in, which reads
# one command a line from standard input. The first argument, if any, is the server's --urls.
set -euo pipefail
cd "$(dirname "$0")"
urls="${1:-http://127.0.0.1:5000}"
dotnet build BarcodeClient.sln -nologo -v q > /dev/null
dotnet stubs/BarcodeServer/bin/Debug/net10.0/BarcodeServer.dll --urls "$urls" > barcode-server.log 2>&1 &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 100); do grep -q "Now listening" barcode-server.log && break; sleep 0.1; done
echo "Barcode server stand-in at $urls (its log: barcode-server.log)"
dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll
