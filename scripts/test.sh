#!/usr/bin/env bash
# Собирает сайт, запускает его на чистых базах (scripts/start.sh) и прогоняет тесты tests/ против него по HTTP.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/src/WSReport.Web.csproj" -nologo -v q
WSREPORT_RESET_DB=1 bash "$root/scripts/start.sh"
export WSREPORT_URL="${WSREPORT_URL:-http://127.0.0.1:${WSREPORT_PORT:-8080}/}"
dotnet test "$root/tests/WSReport.Tests.csproj" -nologo
