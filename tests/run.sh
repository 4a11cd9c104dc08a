#!/bin/bash
# Builds the program and the tests, then runs the tests under Mono with a virtual display.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/DALNOREX.Tests -c Release -nologo -v q
RUNNER=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -path '*net472*' -name xunit.console.exe | head -1)
LOG=$(mktemp)
set +e
LANG=de_AT.UTF-8 MONO_IOMAP=all xvfb-run -a mono "$RUNNER" tests/DALNOREX.Tests/bin/Release/net48/DALNOREX.Tests.dll "$@" | tee "$LOG"
STATUS=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\),.*/\1 \2 \3/p' "$LOG" | while read -r alle fehler falsch; do
  echo "$((alle - fehler - falsch)) passed, $((fehler + falsch)) failed"
done
rm -f "$LOG"
exit "$STATUS"
