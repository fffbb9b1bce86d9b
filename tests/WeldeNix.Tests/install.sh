#!/usr/bin/env bash
# What the WeldeNix tests need: Mono (runs the net48 Windows Forms program and xbuild, which its build
# job calls), Xvfb (a display for the forms) and a Chinese font (the form's built-in text).
set -euo pipefail
need=(mono-complete xvfb xauth fonts-wqy-microhei)
missing=()
for p in "${need[@]}"; do
  dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing+=("$p")
done
[ ${#missing[@]} -eq 0 ] && exit 0
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q --no-install-recommends "${missing[@]}"
