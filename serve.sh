#!/usr/bin/env bash
# Serves a web root at http://127.0.0.1:PORT/ until stopped: fastcgi-mono-server4 on FCGI_PORT behind nginx.
# Usage: serve.sh WEBROOT PORT FCGI_PORT. Logs and nginx's files go to .serve/PORT.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$1" && pwd)
port=$2
fcgi_port=$3
scratch=$here/.serve/$port
mkdir -p "$scratch"
sed -e "s|@ROOT@|$root|g; s|@SCRATCH@|$scratch|g; s|@PORT@|$port|g; s|@FCGI_PORT@|$fcgi_port|g" "$here/nginx.conf" > "$scratch/nginx.conf"
pids=
trap 'kill $pids 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM
fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:"$fcgi_port" > "$scratch/fastcgi.log" 2>&1 &
pids=$!
nginx -p "$scratch" -e "$scratch/error.log" -c "$scratch/nginx.conf" -g 'daemon off;' &
pids="$pids $!"
echo "Serving $root at http://127.0.0.1:$port/ (Ctrl-C stops)"
wait
