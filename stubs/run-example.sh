#!/usr/bin/env bash
# Starts the stand-in radio and GPS receiver on socat pseudo-terminal pairs, runs the example
# against them and ends what it started. Usage: stubs/run-example.sh [motorola|sepura]
set -euo pipefail
cd "$(dirname "$0")/.."
maker=${1:-motorola}
dotnet build -nologo -v q
dir=$(mktemp -d)
n=0
while [ -e /dev/ttyUSB$n ]; do n=$((n + 1)); done
gps=/dev/ttyUSB$n
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; rm -rf "$dir" "$gps"' EXIT

socat pty,raw,echo=0,link=$dir/radio pty,raw,echo=0,link=$dir/radio-far & pids+=($!)
socat pty,raw,echo=0,link=$gps pty,raw,echo=0,link=$dir/gps-far & pids+=($!)
while [ ! -e $dir/radio-far ] || [ ! -e $dir/gps-far ]; do sleep 0.1; done

export LD_PRELOAD=$PWD/stubs/libptymodem.so
# The radio sends one unsolicited telegram after three seconds.
(sleep 3; echo "+CTXG: 1,3,0,0") | mono stubs/Radio/bin/Debug/net48/Radio.exe $dir/radio-far $maker & pids+=($!)
mono stubs/GpsReceiver/bin/Debug/net48/GpsReceiver.exe $dir/gps-far & pids+=($!)
mono example/bin/Debug/net48/Example.exe $dir/radio $maker
