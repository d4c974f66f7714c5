#!/usr/bin/env bash
# Запускает PostgreSQL (создаёт базы wellsite и udpsys из src/App_Data/*.sql, если их нет),
# собирает сайт, если он не собран, и поднимает fastcgi-mono-server4 за nginx на 127.0.0.1.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${WSREPORT_PORT:-8080}"
fcgi_port="${WSREPORT_FCGI_PORT:-9001}"
run="$root/.run"
mkdir -p "$run"

# PostgreSQL: кластер main на 5432
ver="$(ls /usr/lib/postgresql | sort -n | tail -1)"
[ -d "/etc/postgresql/$ver/main" ] || pg_createcluster "$ver" main >/dev/null
pg_ctlcluster "$ver" main start 2>/dev/null || true
for i in $(seq 30); do runuser -u postgres -- pg_isready -q -h 127.0.0.1 && break; sleep 1; done
psql_su() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
psql_su -tAc "SELECT 1 FROM pg_roles WHERE rolname='wsreport'" | grep -q 1 \
	|| psql_su -c "CREATE ROLE wsreport LOGIN PASSWORD 'wsreport'"
# Базы создаются из src/App_Data, если их нет; WSREPORT_RESET_DB=1 (его ставит scripts/test.sh) создаёт их заново
for db in wellsite udpsys; do
	[ -n "${WSREPORT_RESET_DB:-}" ] && psql_su -c "DROP DATABASE IF EXISTS $db WITH (FORCE)"
	if ! psql_su -tAc "SELECT 1 FROM pg_database WHERE datname='$db'" | grep -q 1; then
		psql_su -c "CREATE DATABASE $db OWNER wsreport"
		PGPASSWORD=wsreport psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U wsreport -d "$db" -f "$root/src/App_Data/$db.sql"
	fi
done

# Сборка
[ -f "$root/src/bin/WSReport.Web.dll" ] || dotnet build "$root/src/WSReport.Web.csproj" -nologo -v q

# FastCGI-сервер Mono и nginx
[ -f "$run/fcgi.pid" ] && kill "$(cat "$run/fcgi.pid")" 2>/dev/null || true
[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
sleep 1
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:"$fcgi_port" \
	>"$run/fcgi.log" 2>&1 &
echo $! >"$run/fcgi.pid"
cat >"$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
	access_log off;
	client_max_body_size 100m;
	client_body_temp_path $run/nginx-body;
	fastcgi_temp_path $run/nginx-fastcgi;
	proxy_temp_path $run/nginx-proxy;
	uwsgi_temp_path $run/nginx-uwsgi;
	scgi_temp_path $run/nginx-scgi;
	fastcgi_read_timeout 300s;
	server {
		listen 127.0.0.1:$port;
		root $root/src;
		location / {
			fastcgi_pass 127.0.0.1:$fcgi_port;
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		}
	}
}
CONF
nginx -c "$run/nginx.conf"

for i in $(seq 120); do
	curl -sf "http://127.0.0.1:$port/api/version" >/dev/null && break
	sleep 1
done
curl -sf "http://127.0.0.1:$port/api/version" >/dev/null || { echo "site did not start; see $run/fcgi.log" >&2; exit 1; }
echo "site: http://127.0.0.1:$port/"
