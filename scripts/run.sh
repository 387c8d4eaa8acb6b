#!/usr/bin/env bash
# VetWebApi: install what is missing, build, and start the site (fastcgi-mono-server4 behind nginx on
# 127.0.0.1:8080) on a fresh run folder.
#   scripts/run.sh start   keep it running for a person until Ctrl-C
#   scripts/run.sh test    run the tests against it, then stop everything
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
MODE=${1:-start}
RUN=${RUN_DIR:-$ROOT/.run}
SITE_PORT=8080
FCGI_PORT=9000
export MONO_IOMAP=all MONO_REGISTRY_PATH="$RUN/registry" MONO_TRACE_LISTENER=Console.Error

log() { echo "[run.sh] $*" >&2; }

install_missing() {
    if command -v mono >/dev/null && command -v fastcgi-mono-server4 >/dev/null && command -v nginx >/dev/null \
        && [ -f /usr/lib/mono/4.5/System.Web.Mvc.dll ]; then return; fi
    log "installing mono-complete, mono-fastcgi-server4, nginx-light"
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light >/dev/null
}

build() {
    log "building"
    dotnet build "$ROOT/src/VetWebApi.csproj" -nologo -v q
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
    set +e
    VET_SITE="http://127.0.0.1:$SITE_PORT/" SITE_LOG="$RUN/site.log" \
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
start_site
case "$MODE" in
    test) run_tests ;;
    start) log "running; Ctrl-C stops"; wait ;;
    *) echo "usage: $0 start|test" >&2; exit 2 ;;
esac
