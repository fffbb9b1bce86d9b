#!/usr/bin/env bash
# Builds every project of the solution and runs every test, then prints the totals as one line:
# "tests: N passed, N failed". Test suites that `dotnet test` can't run (e.g. under Mono) have a
# tests/<Part>.Tests/run.sh that writes "PASSED FAILED" to TestResults/<name>.counts.
set -uo pipefail
cd "$(dirname "$0")"
rm -rf TestResults
mkdir -p TestResults
status=0
dotnet build SolbeTec.sln -c Debug -nologo -v q || exit 1
# The IDE's stop ends every process of a game runner's or build tool's name on the machine, with all it started
# (004's StopProgram): the tests run in a process namespace of their own where the machine allows it, so that a CI's
# own "runner" and the other test runs are not among them.
isolated=()
for how in "--pid --fork --mount-proc" "--user --map-root-user --pid --fork --mount-proc"; do
  unshare $how true 2>/dev/null && { isolated=(unshare $how); break; }
done
"${isolated[@]}" dotnet test SolbeTec.sln --no-build -nologo --logger trx --results-directory TestResults || status=1
for s in tests/*/run.sh; do
  [ -e "$s" ] || continue
  bash "$s" || status=1
done
python3 - <<'PY'
import glob, re
p = f = 0
for t in glob.glob("TestResults/**/*.trx", recursive=True):
    m = re.search(r'<Counters [^>]*', open(t, encoding="utf-8").read())
    if m:
        c = dict(re.findall(r'(\w+)="(\d+)"', m.group(0)))
        p += int(c.get("passed", 0)); f += int(c.get("failed", 0)) + int(c.get("error", 0)) + int(c.get("timeout", 0))
for c in glob.glob("TestResults/*.counts"):
    a, b = open(c).read().split()[:2]
    p += int(a); f += int(b)
print(f"tests: {p} passed, {f} failed")
PY
exit $status
