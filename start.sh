#!/usr/bin/env bash
# Builds and starts the site: nginx on 127.0.0.1:8090 passes every request to
# fastcgi-mono-server4 serving site/; and the mailing-list replacement server
# (stubs/newsletter-server.js) on 127.0.0.1:443.   ./start.sh starts them, ./start.sh stop stops them.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=$root/.run
mkdir -p "$run/tmp"

stop() {
  [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
  for pid in "$run/fastcgi.pid" "$run/newsletter.pid"; do [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true; done
  rm -f "$run/nginx.pid" "$run/fastcgi.pid" "$run/newsletter.pid"
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop

[ -d "$root/stubs/node_modules/less" ] || (cd "$root/stubs" && npm install --no-audit --no-fund --silent)
dotnet build "$root/src/Wellenix.csproj" -nologo -v q

# The mailing-list services' host names (Mailchimp's data center is the suffix of each key in the
# content data) point at this machine, whose replacement server has a certificate that Mono trusts.
certs=$run/certs
ca=/usr/local/share/ca-certificates/wellenix-newsletter-ca.crt
if [ ! -f "$certs/server.crt" ] || ! cmp -s "$certs/ca.crt" "$ca"; then
  mkdir -p "$certs"
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=Wellenix newsletter stand-in CA" -keyout "$certs/ca.key" -out "$certs/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=api.createsend.com" -keyout "$certs/server.key" -out "$certs/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:api.createsend.com,DNS:*.api.mailchimp.com\n' > "$certs/san"
  openssl x509 -req -days 365 -in "$certs/server.csr" -CA "$certs/ca.crt" -CAkey "$certs/ca.key" -CAcreateserial -extfile "$certs/san" -out "$certs/server.crt" 2>/dev/null
  cp "$certs/ca.crt" "$ca"
  update-ca-certificates > /dev/null 2>&1
  cert-sync /etc/ssl/certs/ca-certificates.crt > /dev/null
fi
for host in api.createsend.com $(grep -o '"newsletterAPIKey": "[^"]*"' "$root/stubs/data/content.json" | sed 's/.*-\([a-z0-9]*\)"$/\1.api.mailchimp.com/'); do
  grep -q " $host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
nohup node "$root/stubs/newsletter-server.js" "$certs/server.key" "$certs/server.crt" > "$run/newsletter.log" 2>&1 &
echo $! > "$run/newsletter.pid"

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
