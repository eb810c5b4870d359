#!/usr/bin/env bash
# Stand-in for a MinIO server: starts s3rver (an S3-compatible server from the npm registry) on
# 127.0.0.1 with a new empty data folder, points CLOUDFILE_ENDPOINT, CLOUDFILE_ACCESSKEY and
# CLOUDFILE_SECRETKEY at it, runs the given command from the caller's folder, then stops the server
# and removes the folder.
# Usage: stubs/s3rver.sh dotnet test tests/Evrerel.Tests
set -u
stubs=$(cd "$(dirname "$0")" && pwd)
[ -d "$stubs/node_modules" ] || (cd "$stubs" && npm ci --silent) || exit 1
data=$(mktemp -d)
node "$stubs/node_modules/s3rver/bin/s3rver.js" -d "$data/store" -a 127.0.0.1 -p 0 >"$data/log" 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null; wait $pid 2>/dev/null; rm -rf "$data"' EXIT
for _ in $(seq 100); do
  endpoint=$(sed -n 's/^S3rver listening on //p' "$data/log")
  [ -n "$endpoint" ] && break
  kill -0 $pid 2>/dev/null || { cat "$data/log" >&2; exit 1; }
  sleep 0.1
done
[ -n "$endpoint" ] || { echo "s3rver did not start" >&2; exit 1; }
export CLOUDFILE_ENDPOINT=$endpoint CLOUDFILE_ACCESSKEY=S3RVER CLOUDFILE_SECRETKEY=S3RVER
"$@"
