#!/usr/bin/env bash
# bash run.sh build     builds the library, the stand-ins, the tests and the example
# bash run.sh test      builds, starts the stand-ins, runs every test under Xvfb, stops them
# bash run.sh example   builds, starts the stand-ins, runs the example under Xvfb, stops them
set -euo pipefail
cd "$(dirname "$0")"

build() {
    mkdir -p stubs/bin
    gcc -shared -fPIC -Wall -o stubs/bin/libuser32.so stubs/win32.c -lX11
    cp stubs/bin/libuser32.so stubs/bin/libwinInet.so
    cp stubs/bin/libuser32.so stubs/bin/libole32.so
    dotnet build tests -nologo -v q
    dotnet build examples -nologo -v q
}

free_port() {
    python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'
}

wait_port() {
    for _ in $(seq 50); do
        python3 -c 'import socket, sys; socket.create_connection(("127.0.0.1", int(sys.argv[1])), 1)' "$1" 2>/dev/null && return
        sleep 0.2
    done
    echo "stand-in on port $1 did not start" >&2
    exit 1
}

# Starts the SQL Server and web service stand-ins on free ports in a fresh folder, and points
# BRIVATRO_CONN01, http_proxy, BRIVATRO_OUTBOX and BROWSER_LOG at them.
start_stand_ins() {
    work=$(mktemp -d)
    sql_port=$(free_port)
    web_port=$(free_port)
    python3 stubs/sqlserver.py "$sql_port" "$work/brivatro.db" & pids="$!"
    python3 stubs/smsapi.py "$web_port" "$work/outbox.txt" & pids="$pids $!"
    trap 'kill $pids 2>/dev/null; rm -rf "$work"' EXIT
    wait_port "$sql_port"
    wait_port "$web_port"
    export BRIVATRO_CONN01="Data Source=127.0.0.1,$sql_port;Initial Catalog=brivatro;User ID=sa;Password=stand-in"
    export http_proxy="http://127.0.0.1:$web_port" no_proxy=""
    export BRIVATRO_OUTBOX="$work/outbox.txt" BROWSER_LOG="$work/browser.log"
    export LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
}

case "${1:-test}" in
    build)
        build
        ;;
    test)
        build
        start_stand_ins
        packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
        timeout 600 xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
            tests/bin/Debug/net48/brivatro.Tests.dll -noshadow
        ;;
    example)
        build
        start_stand_ins
        timeout 120 xvfb-run -a mono examples/bin/Debug/net48/Example.exe "$BRIVATRO_CONN01"
        ;;
esac
