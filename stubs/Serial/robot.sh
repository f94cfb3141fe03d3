#!/usr/bin/env bash
# Stand-in for a robot on a serial line: a loopback plug that echoes back all it receives.
# Usage: stubs/Serial/robot.sh FOLDER COMMAND...
# Builds ptyioctl.so, starts socat with a pseudo-terminal linked as FOLDER/COM3 (the folder the
# program runs in, where Mono opens the port name COM3), runs COMMAND with ptyioctl.so preloaded,
# and stops socat afterwards.
set -e
here=$(cd "$(dirname "$0")" && pwd)
folder=$1
shift
gcc -shared -fPIC -O2 -o "$here/ptyioctl.so" "$here/ptyioctl.c" -ldl
mkdir -p "$folder"
rm -f "$folder/COM3"
socat pty,link="$folder/COM3",raw,echo=0 PIPE &
robot=$!
trap 'kill $robot 2>/dev/null || true' EXIT
for i in $(seq 50); do
    [ -e "$folder/COM3" ] && break
    sleep 0.1
done
LD_PRELOAD="$here/ptyioctl.so" "$@"
