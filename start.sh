#!/usr/bin/env bash
# Builds and starts the replacement server (stubs/server) on 127.0.0.1:8765, where App.config
# points the app, then the app, under Xvfb when there is no display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build PE_TorlaTix_v10 -v q -nologo
dotnet build stubs/server -v q -nologo
mono stubs/server/bin/Debug/net48/ReplacementServer.exe 8765 &
server=$!
trap 'kill $server' EXIT
cd PE_TorlaTix_v10/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then mono PE_TorlaTix_v10.exe; else xvfb-run -a mono PE_TorlaTix_v10.exe; fi
