#!/usr/bin/env bash
# Starts the program under Mono (under Xvfb when there is no display). Arguments go to the program.
# Usage: bash scripts/start.sh [compare command line]
set -euo pipefail
cd "$(dirname "$0")/.."
command -v mono >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth >/dev/null; }
dotnet build DataCompare.csproj -nologo -v q >&2
export MONO_IOMAP=all
EXE=bin/Debug/net48/DataCompare.exe
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a mono "$EXE" "$@"; else exec mono "$EXE" "$@"; fi
