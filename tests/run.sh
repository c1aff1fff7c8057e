#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono (and Xvfb, for the forms).
# Prints "N passed, N failed" last; exits non-zero when the build or a test fails.
set -u
cd "$(dirname "$0")/.."
dotnet build PELRILOR.sln -nologo -v q || exit 1
export MONO_REGISTRY_PATH=$(mktemp -d)
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe)
xvfb-run -a mono "$runner" build/PELRILOR.Tests.dll -noshadow -xml build/test-results.xml
rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("build/test-results.xml").getroot().find("assembly")
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed")
PY
exit $rc
