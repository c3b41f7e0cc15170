#!/usr/bin/env bash
# Starts the backend stand-in and the phone host stand-in together: GalraVel as text on this machine.
# Arguments go to the phone host (--data DIR, --script FILE).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/Backend/setup-hosts.sh > /dev/null
dotnet build stubs/Backend/Backend.csproj -v q -nologo > /dev/null
dotnet build stubs/PhoneHost/PhoneHost.csproj -v q -nologo > /dev/null
dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --xframe-https > "${TMPDIR:-/tmp}/galravel-backend.log" 2>&1 &
trap 'kill $! 2> /dev/null' EXIT
until (exec 3<> /dev/tcp/127.0.0.1/5080) 2> /dev/null; do sleep 0.2; done
dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll "$@"
