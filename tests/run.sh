#!/bin/bash
# Installs what is missing (Mono with Windows Forms, Xvfb, xdotool), builds everything and runs the tests.
set -e
cd "$(dirname "$0")/.."
packages="mono-devel libmono-system-windows-forms4.0-cil libmono-system-management4.0-cil libmono-system-web4.0-cil libmono-system-web-extensions4.0-cil xvfb xauth xdotool"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
dotnet build tests/Tests.csproj
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
# The tests' registry and home folder are a temp folder of their own.
scratch=$(mktemp -d)
HOME=$scratch MONO_REGISTRY_PATH=$scratch/registry MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll
