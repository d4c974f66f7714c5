#!/usr/bin/env bash
# Собирает сайт, запускает его (scripts/start.sh) и прогоняет тесты tests/ против него по HTTP.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/src/WSReport.Web.csproj" -nologo -v q
bash "$root/scripts/start.sh"
dotnet test "$root/tests/WSReport.Tests.csproj" -nologo
