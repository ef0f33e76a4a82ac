#!/usr/bin/env bash
# bash run.sh test: builds the library, its stand-ins and tests, and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libgdiplus
fi

case "${1:-}" in
  test)
    dotnet build tests
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
      tests/bin/Debug/net48/Dallatix.TerrainGeneration.Tests.dll
    ;;
  *)
    echo "usage: bash run.sh test" >&2
    exit 2
    ;;
esac
