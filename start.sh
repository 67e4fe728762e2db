#!/bin/bash
# Builds the site, then serves src/ on 127.0.0.1:PORT (default 8080): nginx in front of Mono's FastCGI server.
set -e
cd "$(dirname "$0")"
port=${1:-8080}
dotnet build src -nologo -v q
tmp=$(mktemp -d)
cat > "$tmp/nginx.conf" <<CONF
user root;
daemon off;
pid $tmp/nginx.pid;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$port;
    root $PWD/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$tmp/fastcgi.sock;
    }
  }
}
CONF
fastcgi-mono-server4 --applications=/:"$PWD/src" --socket=unix:"$tmp/fastcgi.sock" &
fastcgi=$!
nginx -p "$tmp" -e "$tmp/error.log" -c "$tmp/nginx.conf" &
nginx=$!
trap 'kill $fastcgi $nginx; rm -rf "$tmp"' EXIT
trap exit INT TERM
wait
