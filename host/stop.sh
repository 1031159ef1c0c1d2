#!/usr/bin/env bash
# Stops the site started by host/start.sh.
root=$(cd "$(dirname "$0")/.." && pwd)
run=${RUN_DIR:-$root/out/run}
[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
rm -f "$run/nginx.pid" "$run/fastcgi.pid"
exit 0
