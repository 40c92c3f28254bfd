#!/usr/bin/env bash
# Prepara a máquina, compila a solução, sobe o substituto da SEFAZ e roda os testes.
set -e
cd "$(dirname "$0")/.."
bash stubs/setup.sh
[ -f stubs/native/build.sh ] && bash stubs/native/build.sh
dotnet build fiscal.sln
SEFAZ=stubs/sefaz/bin/Debug/net48/sefaz.exe
if [ -f $SEFAZ ]; then
    mono $SEFAZ > stubs/.work/sefaz.log 2>&1 &
    PID=$!
    trap 'kill $PID 2>/dev/null' EXIT
    for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break; sleep 0.2; done
fi
LD_LIBRARY_PATH=$PWD/stubs/native/lib MONO_IOMAP=all xvfb-run -a \
    dotnet test tests/tests.csproj --no-build --blame-hang-timeout 60s
