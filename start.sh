#!/usr/bin/env bash
# Starts the web application on http://127.0.0.1:$PORT/ (default 8080): builds it if needed,
# creates the database from the shipped schema if it is missing, and serves
# src/ActiveDirectoryLogin with fastcgi-mono-server4 behind nginx, in the foreground until stopped.
set -euo pipefail
cd "$(dirname "$0")"
ROOT="$PWD"
APP="$ROOT/src/ActiveDirectoryLogin"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-$((PORT + 1000))}"
RUN="${RUN_DIR:-$ROOT/.run}"
export MONO_IOMAP=all

if [ ! -f "$APP/bin/ActiveDirectoryLogin.dll" ] || [ -n "$(find "$ROOT/src" "$ROOT/stubs" -newer "$APP/bin/ActiveDirectoryLogin.dll" \( -name '*.cs' -o -name '*.csproj' -o -name '*.resx' \) -print -quit)" ]; then
    dotnet build "$APP/ActiveDirectoryLogin.csproj" -v q -nologo
fi

if [ ! -f "$APP/App_Data/RCWebView.db" ]; then
    sqlite3 "$APP/App_Data/RCWebView.db" < "$APP/App_Data/Schema.sql"
fi

mkdir -p "$RUN"

# The AppPool service stand-in (stubs/AppPoolService), at the address Web.config gives its endpoint.
APPPOOL_URL="$(sed -n 's/.*address="\([^"]*\)".*contract="AppPoolService.IAppPoolService".*/\1/p' "$APP/Web.config")"
if [ ! -f "$RUN/AppPoolServiceHost.exe" ] || [ -n "$(find "$ROOT/stubs/AppPoolService" -newer "$RUN/AppPoolServiceHost.exe" -name '*.cs' -print -quit)" ]; then
    mcs -nologo -out:"$RUN/AppPoolServiceHost.exe" -r:System.ServiceModel.dll "$ROOT"/stubs/AppPoolService/*.cs
fi
mono "$RUN/AppPoolServiceHost.exe" "$APPPOOL_URL" > "$RUN/apppool.log" 2>&1 &
APPPOOL_PID=$!

# The DescriptorManager service stand-in (stubs/DescriptorManager), at the address Web.config gives its endpoint.
DESCRIPTORMANAGER_URL="$(sed -n 's/.*address="\([^"]*\)".*contract="DescriptorManager.IDescriptorManager".*/\1/p' "$APP/Web.config")"
if [ ! -f "$RUN/DescriptorManagerHost.exe" ] || [ -n "$(find "$ROOT/stubs/DescriptorManager" -newer "$RUN/DescriptorManagerHost.exe" -name '*.cs' -print -quit)" ]; then
    mcs -nologo -out:"$RUN/DescriptorManagerHost.exe" -r:System.ServiceModel.dll "$ROOT"/stubs/DescriptorManager/*.cs
fi
mono "$RUN/DescriptorManagerHost.exe" "$DESCRIPTORMANAGER_URL" > "$RUN/descriptormanager.log" 2>&1 &
DESCRIPTORMANAGER_PID=$!

cat > "$RUN/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    uwsgi_temp_path $RUN/uwsgi;
    scgi_temp_path $RUN/scgi;
    client_max_body_size 64m;
    server {
        listen 127.0.0.1:$PORT;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
        root $APP;
    }
}
CONF

fastcgi-mono-server4 --applications=/:"$APP" --socket=tcp:127.0.0.1:$FASTCGI_PORT --logfile="$RUN/fastcgi.log" --loglevels=Standard &
FASTCGI_PID=$!
trap 'kill $FASTCGI_PID $APPPOOL_PID $DESCRIPTORMANAGER_PID 2>/dev/null; [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null; exit 0' INT TERM EXIT
echo "Serving on http://127.0.0.1:$PORT/"
nginx -c "$RUN/nginx.conf" -p "$RUN"
