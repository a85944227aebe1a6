#!/usr/bin/env bash
# Builds the program and the tests, then runs the tests with xunit.runner.console under mono.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/ClientTK16L.Tests.csproj -c Release -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
status=0
xvfb-run -a mono "$runner" tests/bin/Release/net48/ClientTK16L.Tests.dll -parallel none -noshadow -xml tests/bin/results.xml "$@" || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('tests/bin/results.xml').getroot().find('assembly')
print('%s passed, %s failed' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors'))))
PY
exit $status
