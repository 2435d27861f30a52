#!/bin/bash
# Builds everything and runs all tests under Mono (in a virtual X display when there is none).
set -o pipefail
cd "$(dirname "$0")"
dotnet build CowCard.sln -nologo -v q || exit 1
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
X=""; [ -z "$DISPLAY" ] && X="xvfb-run -a"
timeout 1200 $X mono "$RUNNER" tests/bin/Debug/Tests.dll -parallel none "$@" | tee /tmp/xunit.out
rc=$?
sed -n -E 's/.*Total: ([0-9]+), Errors: [0-9]+, Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3/p' /tmp/xunit.out | tail -1 | {
  read total failed skipped && echo "$((total - failed - skipped)) passed, $failed failed, $skipped skipped"; }
exit $rc
