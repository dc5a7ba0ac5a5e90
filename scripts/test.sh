#!/bin/bash
# Starts the application with start.sh on a fresh database (db/schema.sql; the tests make their own rows),
# runs the xunit tests under Mono, stops what it started and prints "N passed, N failed" last.
cd "$(dirname "$0")/.."
NUEVA_BD=1 bash scripts/start.sh || { bash scripts/stop.sh; exit 1; }

dotnet build tests/NormeRia.Tests/NormeRia.Tests.csproj -v q -nologo -o run/tests || { bash scripts/stop.sh; exit 1; }
NORMERIA_CORREO="$(pwd)/run/mail" mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" run/tests/NormeRia.Tests.dll "$@" | tee run/tests.log
bash scripts/stop.sh

resumen=$(grep -E "Total: [0-9]+" run/tests.log | tail -1)
[ -z "$resumen" ] && { echo "0 passed, 1 failed"; exit 1; }
numero() { echo "$resumen" | sed -E "s/.*$1: ([0-9]+).*/\\1/"; }
fallos=$(( $(numero Errors) + $(numero Failed) ))
echo "$(( $(numero Total) - fallos - $(numero Skipped) )) passed, $fallos failed"
[ "$fallos" -eq 0 ]
