#!/usr/bin/env bash
# Starts the stand-in controller (stubs/StandInController) on 127.0.0.1 and then ClientTK16L
# pointed at it; builds both first when they are not built.
#
#   bash stubs/start.sh            stand-in in the background, then the program; the stand-in
#                                  stops when the program closes
#   bash stubs/start.sh standin    the stand-in alone, in the foreground (Ctrl+C stops it)
#
# The stand-in keeps its state in stubs/standin-state (made from stubs/StandInController/sample-state
# on the first start; delete the folder to start again from the sample). The program gets
# Logs/settingsCTK.xml and Logs/standin.cfg beside its exe when they are not there yet: the
# configuration with the one controller 127.0.0.1, and the search range 127.0.0.1.
set -e
cd "$(dirname "$0")/.."
root=$(pwd)
export MONO_IOMAP=all

standin=stubs/StandInController/bin/Release/net48/StandInController.exe
program=bin/Release/net48/ClientTK16L.exe
state=stubs/standin-state

if [ ! -f "$standin" ]; then
    dotnet build stubs/StandInController/StandInController.csproj -c Release -nologo -v q
fi
if [ ! -d "$state" ]; then
    cp -r stubs/StandInController/sample-state "$state"
fi

if [ "$1" = "standin" ]; then
    exec mono "$standin" 127.0.0.1 4660 3100 "$state"
fi

if [ ! -f "$program" ]; then
    dotnet build ClientTK16L.csproj -c Release -nologo -v q
fi
if [ ! -f "$program" ]; then
    echo "ClientTK16L.exe is not built (the project still builds a library); the stand-in alone: bash stubs/start.sh standin" >&2
    exit 1
fi

logs=$(dirname "$program")/Logs
mkdir -p "$logs"
if [ ! -f "$logs/standin.cfg" ]; then
    cp stubs/standin.cfg "$logs/standin.cfg"
fi
if [ ! -f "$logs/settingsCTK.xml" ]; then
    sed "s|CONFIG_FILE|$root/$logs/standin.cfg|" stubs/settingsCTK.xml > "$logs/settingsCTK.xml"
fi

mono "$standin" 127.0.0.1 4660 3100 "$state" &
standin_pid=$!
trap 'kill $standin_pid 2>/dev/null' EXIT
sleep 2

if [ -z "$DISPLAY" ]; then
    xvfb-run -a mono "$program"
else
    mono "$program"
fi
