#!/usr/bin/env bash
# ./build.sh          builds the add-in (CommodityAddIn.dll) and its stand-ins
# ./build.sh test     builds everything and runs the tests under Mono
# ./build.sh start    starts the add-in in the Excel stand-in (stubs/ExcelHost)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
case "${1:-build}" in
  build)
    dotnet build CommodityAddIn.csproj -c Release -nologo -v q ;;
  test)
    dotnet build tests/CommodityAddIn.Tests/CommodityAddIn.Tests.csproj -c Release -nologo -v q
    runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
    mkdir -p out
    xvfb-run -a mono "$runner" out/main/bin/CommodityAddIn.Tests/Release/net48/CommodityAddIn.Tests.dll -noshadow -parallel none | tee out/test.log
    summary=$(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' out/test.log | tail -1)
    [ -n "$summary" ] || { echo "the test run ended without its summary"; exit 1; }
    echo "$summary" | awk -F'[:,] ' '{ print ($2 - $4 - $6) " passed, " ($4 + $6) " failed"; exit ($4 + $6 > 0) }' ;;
  start)
    shift
    dotnet build stubs/ExcelHost/ExcelHost.csproj -c Release -nologo -v q
    mono out/main/bin/ExcelHost/Release/net48/ExcelHost.exe "$@" ;;
  *) echo "usage: $0 [build|test|start]"; exit 2 ;;
esac
