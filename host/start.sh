#!/usr/bin/env bash
# Starts the laid-out site under fastcgi-mono-server4 behind nginx on 127.0.0.1 and prints its
# address. PORT (default 8480) and FCGI_PORT (default 9480) choose the ports; host/stop.sh stops it.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
site=${SITE_DIR:-$root/out/site}
run=${RUN_DIR:-$root/out/run}
port=${PORT:-8480}
fcgi=${FCGI_PORT:-9480}
"$root/host/stop.sh" >/dev/null 2>&1 || true
mkdir -p "$run"
sed -e "s|@ROOT@|$root|g" -e "s|@SITE@|$site|g" -e "s|@PORT@|$port|g" -e "s|@FCGI@|$fcgi|g" -e "s|@RUN@|$run|g" \
  "$root/host/nginx.conf.in" > "$run/nginx.conf"
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$site/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export SPI_SIGNIN_ACCOUNTS=${SPI_SIGNIN_ACCOUNTS:-$root/stubs/SignIn/accounts.txt}
export AGENTS_DATA_FILE=${AGENTS_DATA_FILE:-$root/stubs/Agents/agents.sample.json}
nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi /printlog=true \
  > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf" -p "$run"
# Wait until the site answers its home page (the first request compiles and starts it).
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' -m 120 "http://127.0.0.1:$port/" || true)
  case "$code" in 000|502|504) sleep 1 ;; *) break ;; esac
done
echo "Status Web: http://127.0.0.1:$port/"
