#!/bin/sh
# Builds the native stand-ins (asx.dll -> libasx.so, asspnfce.dll -> libasspnfce.so) into
# stubs/native/lib. Mono finds them through LD_LIBRARY_PATH=stubs/native/lib.
set -e
cd "$(dirname "$0")"
mkdir -p lib
gcc -shared -fPIC -O2 -Wall -Wextra -o lib/libasx.so asx.c
gcc -shared -fPIC -O2 -Wall -Wextra -o lib/libasspnfce.so asspnfce.c
