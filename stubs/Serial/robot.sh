#!/usr/bin/env bash
# Stand-in for robots on serial lines: loopback plugs that echo back all they receive.
# Usage: stubs/Serial/robot.sh FOLDER COMMAND...
# Builds ptyioctl.so, starts socat with a pseudo-terminal linked as FOLDER/COM3 and another as
# FOLDER/COM4 (the folder the program runs in, where Mono opens the port names COM3 and COM4),
# runs COMMAND with ptyioctl.so preloaded, and stops socat afterwards.
set -e
here=$(cd "$(dirname "$0")" && pwd)
folder=$1
shift
gcc -shared -fPIC -O2 -o "$here/ptyioctl.so" "$here/ptyioctl.c" -ldl
mkdir -p "$folder"
robots=
for name in COM3 COM4; do
    rm -f "$folder/$name"
    socat pty,link="$folder/$name",raw,echo=0 PIPE &
    robots="$robots $!"
done
trap 'kill $robots 2>/dev/null || true' EXIT
for i in $(seq 50); do
    [ -e "$folder/COM3" ] && [ -e "$folder/COM4" ] && break
    sleep 0.1
done
LD_PRELOAD="$here/ptyioctl.so" "$@"
