#!/bin/bash
# Runs a command with the stand-ins of stubs/ in place of what Windows would provide:
#   MONO_CONFIG     stubs/mono.config (maps hid, setupapi, kernel32, user32, winscard, shell32 to libwinapi.so)
#   LD_LIBRARY_PATH where the build puts libwinapi.so (stubs/StandIn/bin/Debug/net48, beside StandIn.exe)
#   STANDIN_DIR     the folder of plugged devices (kept if set, else a fresh temporary folder, removed afterwards)
#   PATH            stubs/bin first (explorer.exe, xdg-open)
# and under xvfb-run when no display is set. Exits with the command's status.
# Usage: bash stubs/with-standins.sh dotnet test Valnenix.sln
#        bash stubs/with-standins.sh mono 001_Companion/bin/Debug/net48/Companion.exe
stubs="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
if [ $# -eq 0 ]; then
    echo "usage: bash $0 <command> [arguments...]" >&2
    exit 2
fi
export MONO_CONFIG="$stubs/mono.config"
export LD_LIBRARY_PATH="$stubs/StandIn/bin/Debug/net48${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
created=
if [ -z "$STANDIN_DIR" ]; then
    STANDIN_DIR="$(mktemp -d "${TMPDIR:-/tmp}/standin.XXXXXX")"
    created=1
    echo "STANDIN_DIR=$STANDIN_DIR (removed at the end)" >&2
fi
mkdir -p "$STANDIN_DIR"
export STANDIN_DIR="$(cd "$STANDIN_DIR" && pwd)"
export PATH="$stubs/bin:$PATH"
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
    xvfb-run -a "$@"
else
    "$@"
fi
status=$?
[ -n "$created" ] && rm -rf "$STANDIN_DIR"
exit $status
