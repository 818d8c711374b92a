#!/usr/bin/env bash
# Builds and starts the site: nginx on 127.0.0.1:8090 passes every request to
# fastcgi-mono-server4 serving site/.   ./start.sh starts it, ./start.sh stop stops it.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=$root/.run
mkdir -p "$run/tmp"

stop() {
  [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
  [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  rm -f "$run/nginx.pid" "$run/fastcgi.pid"
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop

[ -d "$root/stubs/node_modules/less" ] || (cd "$root/stubs" && npm install --no-audit --no-fund --silent)
dotnet build "$root/src/Wellenix.csproj" -nologo -v q

cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/tmp/body;
  fastcgi_temp_path $run/tmp/fastcgi;
  proxy_temp_path $run/tmp/proxy;
  uwsgi_temp_path $run/tmp/uwsgi;
  scgi_temp_path $run/tmp/scgi;
  server {
    listen 127.0.0.1:8090;
    root $root/site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9091;
    }
  }
}
CONF

nohup fastcgi-mono-server4 /applications=/:"$root/site" /socket=tcp:127.0.0.1:9091 \
  > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"

# The first request starts the application; wait until it answers.
for _ in $(seq 1 90); do
  if curl -sf -o /dev/null -X POST -H 'Content-Type: application/json' -d '{}' http://127.0.0.1:8090/umbraco/api/basket/get; then
    echo "site started on http://127.0.0.1:8090 (stop it with ./start.sh stop)"; exit 0
  fi
  sleep 2
done
echo "the site did not answer; see $run/fastcgi.log" >&2
exit 1
