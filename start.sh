#!/usr/bin/env bash
# Starts MzServiceTicker on 127.0.0.1: nginx in front of fastcgi-mono-server4 (in place of IIS).
# Usage: ./start.sh [PORT] [WEBROOT]
#   PORT     port on 127.0.0.1 (default: a free one); printed when the server starts
#   WEBROOT  web root to serve as it is (default: build src/ and serve it)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
free_port() { python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }

port=${1:-$(free_port)}
webroot=${2:-}
if [ -z "$webroot" ]; then
    dotnet build "$here/src/MzServiceTicker.csproj" -nologo -v q >&2
    webroot=$here/src
fi
webroot=$(cd "$webroot" && pwd)
fcgi_port=$(free_port)
run=$(mktemp -d "${TMPDIR:-/tmp}/mzserviceticker.XXXXXX")
mkdir -p "$run/tmp"

cat > "$run/nginx.conf" <<EOF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $webroot;
        location / {
            fastcgi_pass 127.0.0.1:$fcgi_port;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF

TMPDIR=$run/tmp fastcgi-mono-server4 /applications=/:"$webroot" /socket=tcp:127.0.0.1:$fcgi_port > "$run/fastcgi.log" 2>&1 &
fcgi_pid=$!
trap 'kill $fcgi_pid 2>/dev/null || true' EXIT INT TERM
echo "MzServiceTicker at http://127.0.0.1:$port/ (sign in as admin, password admin; logs in $run)"
nginx -e "$run/nginx-error.log" -p "$run" -c "$run/nginx.conf"
