#!/usr/bin/env bash
# Builds the app and starts it, under Xvfb when there is no display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build 002_PETorlaTixv10Controllers -v q -nologo
cd 002_PETorlaTixv10Controllers/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then exec mono PE_TorlaTix_v10.exe; else exec xvfb-run -a mono PE_TorlaTix_v10.exe; fi
