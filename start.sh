#!/usr/bin/env bash
# Starts the program: Azurite (file storage stand-in) and the backend stand-in, which serves the
# client at http://127.0.0.1:5000 (or the address given as the first argument).
set -euo pipefail
cd "$(dirname "$0")"
AZURITE=$(bash stubs/azurite.sh)
trap 'kill $AZURITE 2>/dev/null || true' EXIT
dotnet run --project stubs/Server/Welvevex.Matchreporting.Stubs.Server.csproj --urls "${1:-http://127.0.0.1:5000}"
