#!/usr/bin/env bash
# Installs the local npm registry (Verdaccio, the exact version in registry/package.json and its
# package-lock.json) that the gmpm tests start on 127.0.0.1. Needs node 20+ and npm. Idempotent.
set -euo pipefail
cd "$(dirname "$0")/registry"
if [ -x node_modules/.bin/verdaccio ] && node_modules/.bin/verdaccio --version 2>/dev/null | grep -qx 'v\?6\.8\.0'; then
  exit 0
fi
npm ci --no-audit --no-fund --loglevel=error || npm install --no-audit --no-fund --loglevel=error
