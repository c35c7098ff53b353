#!/usr/bin/env bash
# Builds everything and runs every test: installs Mono and Xvfb from Debian where missing,
# starts the local servers the tests use, then `xvfb-run -a dotnet test`.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
[ -e /usr/lib/x86_64-linux-gnu/libsqlite3.so.0 ] || need+=(libsqlite3-0)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
bash tests/servers.sh
# -noreset: the app runs as many short X clients one after another.
xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" dotnet test PETorlaTix.sln
