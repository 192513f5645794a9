#!/usr/bin/env bash
# Installs what is missing (Debian's Mono, xvfb, gcc), builds, sets up the stand-in network drive
# (stubs/netdrive) at /mnt/lknet and runs all the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v gcc >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel xvfb gcc
fi
mkdir -p build/netshare build/loctmp /mnt/lknet
gcc -shared -fPIC -o build/netdrive.so stubs/netdrive/netdrive.c -ldl
if mountpoint -q /mnt/lknet; then umount /mnt/lknet; fi
mount --bind build/netshare /mnt/lknet
export MONO_IOMAP=all LOCTMP="$PWD/build/loctmp" LK_NETWORK_MOUNT=/mnt/lknet LD_PRELOAD="$PWD/build/netdrive.so"
xvfb-run -a dotnet test tests/Telmelia.Lk.Api.Tests.csproj
