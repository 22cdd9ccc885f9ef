#!/usr/bin/env bash
# Starts the local services and the example host: example/run.sh [okno|wyslij|odbierz] (okno by default).
# Uses the current display, or a virtual one (Xvfb) where there is none.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
dotnet build example/Example.csproj -c Release -v quiet -nologo
stubs/services.sh start
if [ -n "${DISPLAY:-}" ]; then
    mono example/bin/Release/net48/Example.exe "${1:-okno}"
else
    xvfb-run -a mono example/bin/Release/net48/Example.exe "${1:-okno}"
fi
