#!/usr/bin/env bash
# Starts eMis on http://127.0.0.1:$PORT/ : nginx in front of fastcgi-mono-server4 (xsp4 is broken on Debian).
# Settings: PORT (8080), WEBROOT (eMis/), RUN (run/: pids, logs, nginx's temp folders), FCGI_PORT (PORT+1).
# `bash start.sh stop` stops what it started, by pid.
set -e
PATH="$PATH:/usr/sbin:/sbin"
here=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1))}
WEBROOT=$(cd "${WEBROOT:-$here/eMis}" && pwd)
RUN=${RUN:-$here/run}
mkdir -p "$RUN/tmp"
RUN=$(cd "$RUN" && pwd)

if [ "${1:-}" = stop ]; then
  for f in "$RUN"/nginx.pid "$RUN"/fastcgi.pid; do
    [ -f "$f" ] || continue
    pid=$(cat "$f")
    kill "$pid" 2>/dev/null || true
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    rm -f "$f"
  done
  exit 0
fi

for db in eb111 torlezo; do
  [ -f "$WEBROOT/database/$db.mdb" ] || sqlite3 "$WEBROOT/database/$db.mdb" < "$WEBROOT/database/eb111.sql"
done

cat > "$RUN/nginx.conf" <<EOF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$PORT;
    root $WEBROOT;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
EOF

MONO_IOMAP=all LANG=C.UTF-8 nohup fastcgi-mono-server4 /applications=/:"$WEBROOT" /socket=tcp:127.0.0.1:$FCGI_PORT \
  > "$RUN/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$RUN/fastcgi.pid"
nohup nginx -c "$RUN/nginx.conf" -p "$RUN" > "$RUN/nginx.log" 2>&1 < /dev/null &
for i in $(seq 150); do (echo > /dev/tcp/127.0.0.1/$FCGI_PORT) 2>/dev/null && break; sleep 0.2; done
echo "eMis: http://127.0.0.1:$PORT/fLogin.aspx (stop: bash start.sh stop)"
