#!/usr/bin/env bash
# Builds every part and runs all tests under Mono (forms need a display: Xvfb), one at a time: Mono's X11 driver serves one UI thread at a time.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Enterprise.sln -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export TEMP="${TEMP:-/tmp}" MONO_IOMAP=all
set +e
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none -xml tests/bin/results.xml "$@"
rc=$?
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $rc
