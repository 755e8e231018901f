#!/usr/bin/env bash
# Stand-in for the robot's AVR: a pseudo-terminal linked as COM4 in SeniorDesignSocketPing's
# directory, whose far end sends every byte back. Runs the program there with modemlines.so
# preloaded, then ends it.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
cd "$here/../../SeniorDesignSocketPing"
[ -f "$here/modemlines.so" ] || gcc -shared -fPIC -o "$here/modemlines.so" "$here/modemlines.c" -ldl
rm -f COM4
socat pty,raw,echo=0,link=COM4 exec:cat &
avr=$!
trap 'kill $avr 2>/dev/null' EXIT
while [ ! -e COM4 ]; do sleep 0.1; done
LD_PRELOAD="$here/modemlines.so" mono bin/Debug/net48/SeniorDesignSocketPing.exe
