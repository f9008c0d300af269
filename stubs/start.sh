#!/usr/bin/env bash
# Builds VeldaNex and runs it in the foreground under mono-service, in the working directory run/
# laid out with the stand-ins of stubs/.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/run
dotnet build "$root/VeldaNex/VeldaNex.csproj" -nologo -v q
bash "$root/stubs/layout.sh" "$run"
cd "$run"
export MONO_IOMAP=all MONO_EVENTLOG_TYPE="local:$run/eventlog"
exec mono-service --no-daemon -m:VeldaNex -l:"$run/VeldaNex.lock" "$root/VeldaNex/bin/Debug/net48/VeldaNex.exe"
