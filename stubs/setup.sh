#!/bin/sh
# Installs the stand-ins that are not compiled into SimInst.exe: the service control manager
# library (advapi32.c, as libadvapi32.so on the system library path) and regsvr32.exe (on PATH).
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -Wall -o /usr/local/lib/libadvapi32.so advapi32.c
ldconfig
install -m 755 regsvr32.exe /usr/local/bin/regsvr32.exe
