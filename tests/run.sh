#!/bin/bash
# Builds the program and the tests, then runs the tests under Mono with a virtual display.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/DALNOREX.Tests -c Release -nologo -v q
RUNNER=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -path '*net472*' -name xunit.console.exe | head -1)
LANG=de_AT.UTF-8 MONO_IOMAP=all xvfb-run -a mono "$RUNNER" tests/DALNOREX.Tests/bin/Release/net48/DALNOREX.Tests.dll "$@"
