#!/usr/bin/env bash
# Builds every project of the solution, then runs the xunit tests under Mono.
# Closes with a line "N passed, N failed"; exits non-zero when the build or a test fails.
set -eu
cd "$(dirname "$0")/.."
dotnet build CysaRix.sln -nologo -v q -clp:ErrorsOnly
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/bin/Debug/CysaRix.Tests.dll -noshadow "$@" | tee tests/bin/Debug/xunit.log
set -e
summary=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" tests/bin/Debug/xunit.log | tail -1)
if [ -z "$summary" ]; then
  echo "0 passed, 1 failed (the test run did not finish)"
  exit 1
fi
read -r total errors failed skipped <<<"$(echo "$summary" | sed -E 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/')"
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
