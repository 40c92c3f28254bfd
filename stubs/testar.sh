#!/usr/bin/env bash
# Prepara a máquina, compila a solução, sobe o substituto da SEFAZ e roda os testes
# (ou, com o argumento "exemplo", o exemplo em examples/).
set -e
cd "$(dirname "$0")/.."
bash stubs/setup.sh
bash stubs/native/build.sh
dotnet build fiscal.sln
SEFAZ=stubs/sefaz/bin/Debug/net48/sefaz.exe
if [ -f $SEFAZ ]; then
    mono $SEFAZ > stubs/.work/sefaz.log 2>&1 &
    PID=$!
    trap 'kill $PID 2>/dev/null' EXIT
    for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break; sleep 0.2; done
fi
export LD_LIBRARY_PATH=$PWD/stubs/native/lib MONO_IOMAP=all ASSPNFCE_SPOOL=$PWD/stubs/.work/spool.txt
if [ "$1" = exemplo ]; then
    xvfb-run -a mono examples/bin/Debug/net48/exemplo.exe
else
    xvfb-run -a dotnet test tests/tests.csproj --no-build --blame-hang-timeout 60s
fi
