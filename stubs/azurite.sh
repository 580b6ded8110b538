#!/usr/bin/env bash
# Installs (once) and starts Azurite's blob service, the stand-in for the file storage, in the
# background on 127.0.0.1:10000. Prints its process id.
set -euo pipefail
cd "$(dirname "$0")"
[ -x node_modules/.bin/azurite-blob ] || npm install --no-audit --no-fund --loglevel=error >&2
node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent >/dev/null 2>&1 &
PID=$!
# Waits until the blob service answers (any HTTP status), at most 30 s.
for _ in $(seq 60); do
  curl -s -o /dev/null http://127.0.0.1:10000/ && break
  sleep 0.5
done
echo $PID
