#!/usr/bin/env bash
# Builds and runs every test under Mono and Xvfb, on a fresh run folder run/test; ends with "N passed, N failed".
RUN="$(cd "$(dirname "$0")" && pwd)/run/test"
rm -rf "$RUN"
source "$(dirname "$0")/setup.sh"
trap '[ -z "${SQLSERVER_PID:-}" ] || kill $SQLSERVER_PID' EXIT
packages=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
env "ProgramFiles(x86)=$RUN/Program Files (x86)" xvfb-run -a mono "$runner" \
	"$ROOT/tests/bin/Debug/net48/TELTATRO.InstallFeedbackServerKit.Tests.dll" -parallel none -noshadow -xml "$RUN/results.xml" || status=$?
python3 - "$RUN/results.xml" <<'PY'
import os, sys, xml.etree.ElementTree as ET
if not os.path.exists(sys.argv[1]):
    sys.exit("the test run ended before writing its results")
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed")
PY
exit $status
