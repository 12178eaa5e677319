#!/usr/bin/env bash
# Starts the stand-ins of stubs/, then the service under mono-service in the foreground.
# Stop it with: kill $(cat /tmp/backend-lms/servico.lock)
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/hosts.sh
dotnet build src -v q -nologo >/dev/null
cd src/bin/Debug/net48
exec mono-service --no-daemon -l:"${BACKEND_HOSTS:-/tmp/backend-lms}/servico.lock" Servicos.exe
