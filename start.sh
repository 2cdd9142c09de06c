#!/usr/bin/env bash
# Builds, then serves web/ at http://127.0.0.1:${PORT:-8080}/: fastcgi-mono-server4 on the next port behind nginx.
# SIGTERM or Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=$((PORT + 1))
RUN="$PWD/.run/$PORT"

dotnet build src/Kingdee.BOS.ServiceInterface.csproj -nologo -v quiet
mkdir -p "$RUN"
cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { worker_connections 256; }
http {
    access_log off;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    uwsgi_temp_path $RUN/uwsgi;
    scgi_temp_path $RUN/scgi;
    server {
        listen 127.0.0.1:$PORT;
        root $PWD/web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF

pids=()
stop() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap stop EXIT
trap 'exit 0' INT TERM
fastcgi-mono-server4 --applications=/:"$PWD/web" --socket=tcp:127.0.0.1:$FCGI_PORT &
pids+=($!)
nginx -p "$RUN" -e "$RUN/error.log" -c "$RUN/nginx.conf" -g 'daemon off;' &
pids+=($!)
echo "serving http://127.0.0.1:$PORT/"
wait -n
