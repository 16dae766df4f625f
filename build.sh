#!/usr/bin/env bash
# Builds the solution; "test" then runs the tests under Mono and Xvfb; "start" starts the BLL.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build IXVOTRA.slnx -c Release -nologo -v q -clp:ErrorsOnly
case "${1:-}" in
  test)
    runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)
    timeout 1200 xvfb-run -a -s "-screen 0 1280x800x24" mono "$runner" tests/bin/Release/net48/IXVOTRA.Tests.dll -parallel none -noshadow -noappdomain ;;
  start)
    cd IXVOTRA.BLL/bin/Release/net48
    if [ -n "${DISPLAY:-}" ]; then exec mono IXVOTRA.BLL.exe; else exec xvfb-run -a -s "-screen 0 1280x800x24" mono IXVOTRA.BLL.exe; fi ;;
esac
