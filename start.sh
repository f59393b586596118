#!/bin/bash
# Builds Spider and starts it beside Spider.exe, on a display of Xvfb's where none is set.
set -e
cd "$(dirname "$0")"
dotnet build -v q Spider/Spider.csproj
cd Spider/bin/Debug/net48
if [ -z "$DISPLAY" ]; then
	Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
	export DISPLAY=:99
	sleep 1
fi
exec mono Spider.exe "$@"
