#!/usr/bin/env bash
# Builds everything and runs the tests against the stand-ins of stubs/, which it starts and stops.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/hosts.sh
trap 'bash stubs/hosts.sh parar' EXIT
dotnet build src -v q -nologo
dotnet test tests/Servicos.Testes -nologo
