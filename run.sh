#!/usr/bin/env bash
# bash run.sh test: builds the library, its stand-ins and tests, and runs the tests under Mono
# against the terrain API stand-in.
# bash run.sh example FIRST SECOND FOLDER: exports the mesh of the region between two "lat,lon"
# corners to FOLDER (relative to this folder), with the library's example and the API stand-in.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libgdiplus
fi

# Starts the terrain API stand-in on a local port, stops it on exit, and points the library at it.
start_api() {
  local port="${TERRAIN_API_PORT:-5087}"
  mono stubs/TerrainApi/bin/Debug/net48/TerrainApi.exe "$port" &
  local pid=$!
  trap "kill $pid 2>/dev/null" EXIT
  until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do
    kill -0 "$pid" || exit 1
    sleep 0.2
  done
  export TERRAIN_API_ENDPOINT="http://127.0.0.1:$port/prod/"
}

case "${1:-}" in
  test)
    dotnet build tests
    start_api
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
      tests/bin/Debug/net48/Dallatix.TerrainGeneration.Tests.dll
    ;;
  example)
    dotnet build example
    dotnet build stubs/TerrainApi
    start_api
    mono example/bin/Debug/net48/Example.exe "$2" "$3" "$4"
    ;;
  *)
    echo "usage: bash run.sh test | bash run.sh example FIRST SECOND FOLDER" >&2
    exit 2
    ;;
esac
