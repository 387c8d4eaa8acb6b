#!/usr/bin/env bash
# VetWebApi: install what is missing, build, and start the SQL Server stand-in (127.0.0.1:1433) and
# the site (fastcgi-mono-server4 behind nginx on 127.0.0.1:8080) on a fresh run folder, with the
# vet's login and ERP database made from the settings below (see README).
#   scripts/run.sh start   keep it running for a person until Ctrl-C
#   scripts/run.sh test    run the tests against it, then stop everything
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
MODE=${1:-start}
RUN=${RUN_DIR:-$ROOT/.run}
SITE_PORT=8080
FCGI_PORT=9000
SQL_PORT=1433   # as in src/Web.config
export VET_USER=${VET_USER:-vet} VET_PASSWORD=${VET_PASSWORD:-vet} VET_DATABASE=${VET_DATABASE:-VetErp}
export SQL_SA_PASSWORD=${SQL_SA_PASSWORD:-stand-in-sa}
export MONO_IOMAP=all MONO_REGISTRY_PATH="$RUN/registry" MONO_TRACE_LISTENER=Console.Error

log() { echo "[run.sh] $*" >&2; }

install_missing() {
    if command -v mono >/dev/null && command -v csharp >/dev/null && command -v fastcgi-mono-server4 >/dev/null \
        && command -v nginx >/dev/null && command -v curl >/dev/null && [ -f /usr/lib/mono/4.5/System.Web.Mvc.dll ]; then return; fi
    log "installing mono-complete, mono-fastcgi-server4, nginx-light, curl"
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light curl >/dev/null
}

build() {
    log "building"
    dotnet build "$ROOT/src/VetWebApi.csproj" -nologo -v q
    dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj" -nologo -v q -o "$ROOT/stubs/SqlServer/bin/run"
}

STAND_IN="$ROOT/stubs/SqlServer/bin/run/SqlServer.dll"
sql() { dotnet "$STAND_IN" "$1" --data "$RUN/data" "${@:2}"; }

# The SQL password the site sends for an app password (src/Helpers/SecurityUtil.cs).
sql_password() {
    APP_PASSWORD="$1" csharp -r:"$ROOT/src/bin/System.Web.Http.dll" -r:"$ROOT/src/bin/VetWebApi.dll" \
        -e 'print(new VetWebApi.Helpers.SecurityUtil().EncryptSQLPassword("Data" + System.Environment.GetEnvironmentVariable("APP_PASSWORD") + "Lab"));'
}

# One ERP database the vet's login may open, with the objects from stubs/SqlServer/Schema/erp*.sql.
erp_database() {
    sql database "$1" && sql grant "$VET_USER" "$1"
    for f in "$ROOT"/stubs/SqlServer/Schema/erp*.sql; do sql sql "$1" "$f"; done
    printf "INSERT INTO tPA_User (acUserId, acWorker) VALUES ('%s', '%s');\n" "$VET_USER" "$VET_USER" >"$RUN/user.sql" && sql sql "$1" "$RUN/user.sql"
}

start_sql() {
    sql login sa "$SQL_SA_PASSWORD" --sysadmin
    sql login hermes hermes
    sql login "$VET_USER" "$(sql_password "$VET_PASSWORD")"
    sql database Hermes && sql sql Hermes "$ROOT/stubs/SqlServer/Schema/hermes.sql" && sql grant hermes Hermes
    weblogins_database
    erp_database "$VET_DATABASE"
    dotnet "$STAND_IN" serve --data "$RUN/data" --port $SQL_PORT >"$RUN/sql.log" 2>&1 &
    PIDS+=($!)
    for _ in $(seq 60); do grep -q "listening" "$RUN/sql.log" && break; sleep 0.5; done
    grep -q "listening" "$RUN/sql.log" || { log "the SQL Server stand-in did not start"; cat "$RUN/sql.log"; return 1; }
    csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\VetWebApi\", \"DataSource\", \"127.0.0.1,$SQL_PORT\");"
    log "SQL Server stand-in on 127.0.0.1:$SQL_PORT (data: $RUN/data)"
}

# The weblogins database (remote support), which the dbNeuromancer login (hermes) reaches by three-part names.
weblogins_database() {
    sql database weblogins && sql sql weblogins "$ROOT/stubs/SqlServer/Schema/weblogins.sql" && sql grant hermes weblogins
}

# The PAAS stand-in (stubs/Paas) on 127.0.0.1:8091, where src/Web.config's WFApiUrl points; it keeps what it is sent in $RUN/paas.
start_paas() {
    python3 "$ROOT/stubs/Paas/paas.py" "$RUN/paas" 8091 >"$RUN/paas.log" 2>&1 &
    PIDS+=($!)
    for _ in $(seq 20); do grep -q "listening" "$RUN/paas.log" && break; sleep 0.5; done
    grep -q "listening" "$RUN/paas.log" || { log "the PAAS stand-in did not start"; cat "$RUN/paas.log"; return 1; }
    log "PAAS stand-in on 127.0.0.1:8091 (data: $RUN/paas)"
}

# Swagger UI files (npm swagger-ui-dist) in the run folder; the site serves them at swagger/ui/ from SWAGGER_UI_DIST.
install_swagger_ui() {
    command -v npm >/dev/null || DEBIAN_FRONTEND=noninteractive apt-get install -y -qq npm >/dev/null
    npm install --prefix "$RUN/swagger-ui" --prefer-offline --no-save --no-audit --no-fund --silent swagger-ui-dist@5.35.0 \
        || log "swagger-ui-dist was not installed: swagger/ui/index answers 404"
    export SWAGGER_UI_DIST="$RUN/swagger-ui/node_modules/swagger-ui-dist"
}

PIDS=()
stop_all() {
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done
    wait 2>/dev/null || true
}

wait_for() { # url seconds
    for _ in $(seq "$2"); do
        curl -s -o /dev/null -f "$1" && return 0
        sleep 1
    done
    log "no answer from $1"; return 1
}

start_site() {
    mkdir -p "$RUN"
    fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:$FCGI_PORT >"$RUN/site.log" 2>&1 &
    PIDS+=($!)
    cat >"$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/tmp-body; fastcgi_temp_path $RUN/tmp-fastcgi;
  proxy_temp_path $RUN/tmp-proxy; uwsgi_temp_path $RUN/tmp-uwsgi; scgi_temp_path $RUN/tmp-scgi;
  server {
    listen 127.0.0.1:$SITE_PORT;
    root $ROOT/src;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
    nginx -c "$RUN/nginx.conf" -p "$RUN"
    wait_for "http://127.0.0.1:$SITE_PORT/api/testping" 60
    log "site on http://127.0.0.1:$SITE_PORT/ (log: $RUN/site.log)"
}

run_tests() {
    log "building tests"
    dotnet build "$ROOT/tests/VetWebApi.Tests.csproj" -nologo -v q
    local runner
    runner=$(ls "$HOME"/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
    erp_database "${VET_DATABASE}2"
    set +e
    VET_SITE="http://127.0.0.1:$SITE_PORT/" SITE_LOG="$RUN/site.log" VET_DATABASE2="${VET_DATABASE}2" \
        SQL_SA="Data Source=127.0.0.1,$SQL_PORT;User ID=sa;Password=$SQL_SA_PASSWORD;Pooling=false" \
        mono "$runner" "$ROOT/tests/bin/VetWebApi.Tests.dll" -noappdomain -xml "$RUN/tests.xml" | tee "$RUN/tests.out"
    local rc=${PIPESTATUS[0]}
    set -e
    python3 - "$RUN/tests.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {int(a.get('skipped'))} skipped")
PY
    return "$rc"
}

rm -rf "$RUN"; mkdir -p "$RUN"
install_missing
build
trap stop_all EXIT
start_sql
start_paas
install_swagger_ui
start_site
case "$MODE" in
    test) run_tests ;;
    start) for f in "$ROOT"/stubs/SqlServer/Schema/sample*.sql; do sql sql "$VET_DATABASE" "$f"; done
           printf "INSERT INTO _Host_Databases (ID, acDatabase, anHostServerID) VALUES (1, '%s', 1);\nINSERT INTO _Host_Db_Users (acUserId, DatabaseId, acFF, acFV, acFH, acFM, acFO) VALUES ('%s', 1, 'F', 'T', 'F', 'F', 'F');\n" \
               "$VET_DATABASE" "$VET_USER" >"$RUN/hermes-sample.sql"
           sql sql Hermes "$RUN/hermes-sample.sql"
           log "running; try: curl -u $VET_USER:$VET_PASSWORD http://127.0.0.1:$SITE_PORT/api/database; Ctrl-C stops"; wait ;;
    *) echo "usage: $0 start|test" >&2; exit 2 ;;
esac
