#!/usr/bin/env bash
# Builds when needed, starts the admin.php stand-in, and runs the program under Mono from its
# output folder.
set -e
root="$(cd "$(dirname "$0")" && pwd)"
out="$root/src/bin/Debug/net48"
dotnet build "$root/src/Ant_HR_App.csproj" -v q -nologo
export ANT_REPLAY="${ANT_REPLAY:-$root/stubs/replay_sample.txt}"
export MONO_IOMAP=all
# The port is the one in src/srv.ini.
python3 "$root/stubs/admin_server.py" --port 18080 --db "$out/admin_server.db" &
server=$!
trap 'kill $server' EXIT
cd "$out"
mono Ant_HR_App.exe
