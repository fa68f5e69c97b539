#!/bin/bash
# Builds the program and its tests, then runs the tests under Mono.
set -e
cd "$(dirname "$0")"

missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v socat >/dev/null || missing="$missing socat"
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

dotnet build tests/FlowCheckMac_Net4.Tests.csproj
mkdir -p stubs/FlowMeter/bin
gcc -shared -fPIC -o stubs/FlowMeter/bin/ptyshim.so stubs/FlowMeter/ptyshim.c -ldl

# The runner sits beside the tests and runs them in its own domain, so the tests see the
# output folder as the program's folder, as the program does.
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
output=tests/bin/Debug/net48
cp "$packages"xunit.runner.console/2.9.3/tools/net48/* $output/
LD_PRELOAD=$PWD/stubs/FlowMeter/bin/ptyshim.so mono $output/xunit.console.exe $output/FlowCheckMac_Net4.Tests.dll -noappdomain
