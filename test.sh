#!/usr/bin/env bash
# Builds everything and runs the tests, with Azurite started for the file tests.
set -euo pipefail
cd "$(dirname "$0")"
AZURITE=$(bash stubs/azurite.sh)
trap 'kill $AZURITE 2>/dev/null || true' EXIT
dotnet test tests/Welvevex.Matchreporting.Tests.csproj "$@"
