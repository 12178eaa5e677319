#!/usr/bin/env bash
# Starts the stand-ins that the service and the tests talk to, each bound to 127.0.0.1:
# PostgreSQL (port 54329) behind the SQL Server stand-in (port 14330), and the HTTP stand-in
# (port 18080). "bash stubs/hosts.sh parar" stops them. Logs and data go to $BACKEND_HOSTS
# (default /tmp/backend-lms): sqlserver.log lists every statement run, http.log every request.
set -euo pipefail
raiz=$(cd "$(dirname "$0")/.." && pwd)
dir=${BACKEND_HOSTS:-/tmp/backend-lms}
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)

comoPostgres() {
    if [ "$(id -u)" = 0 ]; then su postgres -c "$1"; else bash -c "$1"; fi
}

parar() {
    for p in http sqlserver; do
        if [ -f "$dir/$p.pid" ]; then kill "$(cat "$dir/$p.pid")" 2>/dev/null || true; rm -f "$dir/$p.pid"; fi
    done
    if [ -f "$dir/pg/postmaster.pid" ]; then comoPostgres "$pgbin/pg_ctl -D $dir/pg -m fast stop" >/dev/null || true; fi
}

esperar() {
    for _ in $(seq 1 120); do
        grep -q "escutando" "$dir/$1.log" 2>/dev/null && return 0
        sleep 0.5
    done
    echo "O stand-in $1 não iniciou:" >&2; cat "$dir/$1.log" >&2; exit 1
}

parar
[ "${1:-}" = parar ] && exit 0

mkdir -p "$dir/pg"
[ "$(id -u)" = 0 ] && chown postgres "$dir" "$dir/pg"
[ -f "$dir/pg/PG_VERSION" ] || comoPostgres "$pgbin/initdb -D $dir/pg -A trust -U postgres" >/dev/null
comoPostgres "$pgbin/pg_ctl -D $dir/pg -o '-p 54329 -k $dir -c listen_addresses=127.0.0.1' -l $dir/pg.log -w start" >/dev/null
psql -h 127.0.0.1 -p 54329 -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'lms'" | grep -q 1 \
    || psql -h 127.0.0.1 -p 54329 -U postgres -qc "CREATE DATABASE lms"

dotnet build "$raiz/stubs/SqlServer" -c Release -v q -nologo >/dev/null
dotnet build "$raiz/stubs/Http" -c Release -v q -nologo >/dev/null

nohup dotnet "$raiz/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" --porta 14330 \
    --postgres "Host=127.0.0.1;Port=54329;Database=lms;Username=postgres" \
    --sql "$raiz/src/Banco/Esquema.sql" --pgsql "$raiz/stubs/procedures.sql" --sql "$raiz/src/Banco/DadosIniciais.sql" \
    > "$dir/sqlserver.log" 2>&1 &
echo $! > "$dir/sqlserver.pid"
nohup dotnet "$raiz/stubs/Http/bin/Release/net10.0/Http.dll" "$raiz/stubs/Http/configuracao.json" > "$dir/http.log" 2>&1 &
echo $! > "$dir/http.pid"

esperar sqlserver
esperar http
