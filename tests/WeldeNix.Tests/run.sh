#!/usr/bin/env bash
# The WeldeNix tests (net48, Windows Forms) under Mono and Xvfb with xunit's console runner.
# Started from the repo root; writes "PASSED FAILED" to TestResults/weldenix.counts and exits
# non-zero on a failure. install.sh puts Mono and Xvfb on the machine.
set -uo pipefail
proj=tests/WeldeNix.Tests/WeldeNix.Tests.csproj
mkdir -p TestResults
xml=TestResults/weldenix.xml
rm -f "$xml"
echo "0 1" > TestResults/weldenix.counts
dotnet build "$proj" -c Debug -nologo -v q || exit 1
packages=$(dotnet msbuild "$proj" -nologo -getProperty:NuGetPackageRoot)
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# MONO_IOMAP=all: the form joins project paths that carry backslashes.
MONO_IOMAP=all xvfb-run -a timeout 900 mono "$runner" tests/WeldeNix.Tests/bin/Debug/net48/WeldeNix.Tests.dll \
  -noshadow -parallel none -xml "$xml"
rc=$?
# Read into a variable first: a redirect would empty the counts file before a failed read.
counts=$(python3 - "$xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(int(a.get("passed")), int(a.get("failed")) + int(a.get("errors", "0")))
PY
) || exit 1
echo "$counts" > TestResults/weldenix.counts
read -r passed failed <<< "$counts"
echo "WeldeNix tests under Mono: passed $passed, failed $failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ]
