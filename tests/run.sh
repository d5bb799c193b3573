#!/usr/bin/env bash
# Builds Mapper and its tests, then runs the tests under a virtual display.
# Needs the .NET SDK, mono, xvfb-run and libgdiplus (see .ci/run).
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Mapper.Tests -nologo -v q
export LANG=it_IT.UTF-8 MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a -s "-screen 0 1920x1200x24" mono --debug "$runner" tests/Mapper.Tests/bin/Debug/net48/Mapper.Tests.dll | tee /tmp/mapper-tests.out || status=$?
# The summary as a plain "N passed, N failed" line.
awk -F'[:,] *' '/Total:/ { print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed" }' /tmp/mapper-tests.out
exit ${status:-0}
