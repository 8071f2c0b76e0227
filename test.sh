#!/bin/bash
# Installs what is missing (Debian's Mono, Xvfb, a Japanese font, xdotool), builds the whole
# solution for net48 with the dotnet SDK and runs the tests under Mono in a virtual X display.
set -e
cd "$(dirname "$0")"
packages="mono-devel xvfb xauth fonts-ipafont-gothic xdotool"
if ! dpkg -s $packages >/dev/null 2>&1; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
dotnet build Red.slnx
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')/nunit.consolerunner/3.16.3/tools/nunit3-console.exe"
set +e
xvfb-run -a mono "$runner" bin/Tests.dll --noresult --work=bin | tee bin/test.log
status=${PIPESTATUS[0]}
sed -n 's/^  Test Count: [0-9]*, Passed: \([0-9]*\), Failed: \([0-9]*\).*/\1 passed, \2 failed/p' bin/test.log
exit $status
