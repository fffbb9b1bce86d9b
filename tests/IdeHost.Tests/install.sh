#!/usr/bin/env bash
# What the IDE tests need: the media converter the audio plugin (057) runs (ffmpeg, from the OS's packages) and
# a C++ compiler for the audio engine's stand-in (stubs/yyal), the JDK and openssl the Android keystore (004) runs.
# Idempotent.
set -euo pipefail
need=(ffmpeg g++ openjdk-17-jdk-headless openssl)
missing=()
for p in "${need[@]}"; do
  dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing+=("$p")
done
[ ${#missing[@]} -eq 0 ] && exit 0
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q --no-install-recommends "${missing[@]}"
