#!/usr/bin/env bash
# Serves the web application SqlWebDAV at http://127.0.0.1:$PORT/ (8080 unless PORT is set):
# fastcgi-mono-server4 on 127.0.0.1:$FASTCGI_PORT (9000) behind nginx. Creates the database
# SqlWebDAV/App_Data/webdav.db from SqlWebDAV/App_Data/schema.sql when it is missing. Build first (README).
set -e
root=$(cd "$(dirname "$0")" && pwd)
app=$root/SqlWebDAV
port=${PORT:-8080}
fastcgi_port=${FASTCGI_PORT:-9000}
[ -f "$app/App_Data/webdav.db" ] || sqlite3 "$app/App_Data/webdav.db" < "$app/App_Data/schema.sql"
run=$(mktemp -d)
mkdir "$run/tmp"
sed "s/FASTCGI_PORT/$fastcgi_port/; s/PORT/$port/" "$root/nginx.conf" > "$run/nginx.conf"
fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:"$fastcgi_port" &
trap 'kill $!; rm -rf "$run"' EXIT
nginx -p "$run" -c "$run/nginx.conf"
