#!/usr/bin/env bash
# The project's commands: setup, start, test (see README.md).
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
RUN=${RUN:-/tmp/backend-run}
PGPORT=${PGPORT:-5433}
PGBIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1)
export MONO_IOMAP=all
pids=()

setup() {
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx-light postgresql
}

build() {
    dotnet build "$top/ObleDor/ObleDor.csproj" -nologo -v q
    dotnet build "$top/WELTAZO/example/Example.csproj" -nologo -v q
    dotnet build "$top/stubs/SqlServer/SqlServer.csproj" -nologo -v q
}

wait_for() { # port, what
    for _ in $(seq 1 120); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.5
    done
    echo "$2 did not start on port $1; logs in $RUN" >&2
    return 1
}

start_all() {
    rm -rf "$RUN"
    mkdir -p "$RUN/pg"
    chown postgres "$RUN/pg"
    su postgres -s /bin/sh -c "'$PGBIN/initdb' -D '$RUN/pg/data' -A trust -U postgres" > "$RUN/initdb.log"
    su postgres -s /bin/sh -c "'$PGBIN/pg_ctl' -D '$RUN/pg/data' -l '$RUN/pg/log' -o '-c listen_addresses=127.0.0.1 -p $PGPORT -k $RUN/pg' start" > /dev/null
    wait_for "$PGPORT" PostgreSQL

    # The SQL Server stand-in, on the address that ObleDor/Data/database.xml names.
    dotnet "$top/stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll" 127.0.0.1,1433 \
        "Host=127.0.0.1;Port=$PGPORT;Username=postgres" \
        GALVOTO="$top/ObleDor/Data/GALVOTO.sql" TV2Other="$top/ObleDor/Data/TV2Other.sql" > "$RUN/standin.log" 2>&1 &
    pids+=($!)
    wait_for 1433 "The SQL Server stand-in"

    fastcgi-mono-server4 /applications=/:"$top/ObleDor" /socket=tcp:127.0.0.1:9000 > "$RUN/fastcgi.log" 2>&1 &
    pids+=($!)
    sed -e "s#RUN/#$RUN/#g" -e "s#APP#$top/ObleDor#" "$top/host/nginx.conf" > "$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf" &
    pids+=($!)
    wait_for 9000 fastcgi-mono-server4
    wait_for 8080 nginx
}

stop_all() {
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
    wait 2>/dev/null || true
    su postgres -s /bin/sh -c "'$PGBIN/pg_ctl' -D '$RUN/pg/data' -m fast stop" > /dev/null 2>&1 || true
}

case "${1:-}" in
    setup)
        setup
        ;;
    start)
        build
        trap stop_all EXIT
        trap 'exit 130' INT TERM
        start_all
        echo "serving http://127.0.0.1:8080/Service1.asmx and /TVWebService.asmx; Ctrl-C stops"
        wait
        ;;
    test)
        build
        dotnet build "$top/tests/Tests.csproj" -nologo -v q
        trap stop_all EXIT
        start_all
        runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
        cd "$top/tests/bin/Debug/net48"
        mono "$runner" Tests.dll -parallel none
        ;;
    *)
        echo "usage: $0 setup|start|test" >&2
        exit 2
        ;;
esac
