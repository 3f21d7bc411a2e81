#!/usr/bin/env bash
# Starts ChromeDriverUpdater on the stand-ins: bash stubs/start.sh <Chrome version>
set -e
cd "$(dirname "$0")/.."
out=/tmp/ChromeDriverUpdater
dotnet build -v q -o "$out" stubs/JaneFreeRider
dotnet build -v q -o "$out" src/ChromeDriverUpdater/ChromeDriverUpdater
python3 -m http.server --bind 127.0.0.1 8765 --directory stubs/chromedriver-storage & trap "kill $!" EXIT
sleep 1
CHROMEDRIVER_URL=http://127.0.0.1:8765 mono "$out/ChromeDriverUpdater.exe" "$@"
