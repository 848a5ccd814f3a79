#!/usr/bin/env bash
# Builds when needed and runs the program under Mono from its output folder.
set -e
root="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$root/src/Ant_HR_App.csproj" -v q -nologo
export ANT_REPLAY="${ANT_REPLAY:-$root/stubs/replay_sample.txt}"
export MONO_IOMAP=all
cd "$root/src/bin/Debug/net48"
mono Ant_HR_App.exe
