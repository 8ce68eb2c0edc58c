#!/usr/bin/env bash
# Builds, starts the services' stand-in (stubs/Servicios) on 127.0.0.1:8777, then the program
# under Mono (in Xvfb where there is no display); the stand-in stops when the program ends.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build HostClientWindows.sln -nologo -v q
export MONO_IOMAP=all
mono stubs/Servicios/bin/Debug/net48/Servicios.exe &
servicios=$!
trap 'kill $servicios' EXIT
programa="$PWD/src/bin/Debug/net48/HostClientWindows.exe"
if [ -n "${DISPLAY:-}" ]; then mono "$programa"; else xvfb-run -a mono "$programa"; fi
