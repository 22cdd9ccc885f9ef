#!/usr/bin/env bash
# Builds everything, (re)starts the local services and runs all tests under Mono inside Xvfb.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
dotnet build Poczta.slnx -c Release -v quiet -nologo
stubs/services.sh reset
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
log=$(mktemp)
set +e
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Release/net48/PELSANIA.RALSAVEL.DMS.Library.Tests.dll -noappdomain -noshadow > "$log" 2>&1
status=$?
set -e
# The library's own debug handlers print every SMTP command; keep the runner's lines.
grep -v -E '^(StateChanged_|ResponseRead_|CommandSent_|Transfer_)' "$log"
summary=$(grep -E 'Total: [0-9]+' "$log" | tail -1)
if [ -n "$summary" ]; then
    total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary"); failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
    errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
    echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
fi
rm -f "$log"
exit $status
