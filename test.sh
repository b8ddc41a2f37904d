#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono with xunit's console runner.
# Installs Debian's Mono first when it is absent.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel >/dev/null
fi

dotnet build Selnevel.sln -nologo -v q

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
export MONO_IOMAP=all

set +e
mono "$runner" tests/bin/Debug/net48/Tests.dll -noappdomain -parallel none | tee /tmp/selnevel-tests.log
status=${PIPESTATUS[0]}
set -e

summary=$(grep -E 'Total: [0-9]+' /tmp/selnevel-tests.log | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "Tests: $((total - failed - skipped)) passed, $failed failed, $skipped skipped"
exit "$status"
