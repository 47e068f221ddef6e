#!/usr/bin/env bash
# ./run.sh test    builds everything and runs the tests
# ./run.sh start   builds and starts BelmeDex (under Xvfb when there is no display)
# Both install the Debian packages that are missing, start CUPS with the PDF queue as the default
# printer, and run stubs/server on 127.0.0.1:18090 until they end.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
sudo=$([ "$(id -u)" = 0 ] || echo sudo)

missing=()
for package in mono-complete xvfb xauth cups printer-driver-cups-pdf fonts-wqy-microhei curl; do
  dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
  $sudo apt-get update
  $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

# The stand-in printer: every job becomes a PDF in ~/PDF.
pgrep -x cupsd >/dev/null || $sudo cupsd
for _ in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || $sudo lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
$sudo lpadmin -d PDF

dotnet build BelmeDex.sln

dotnet stubs/server/bin/Debug/net10.0/server.dll stubs/server/data > stubs/server/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 60); do curl -s -o /dev/null http://127.0.0.1:18090/data/printclient/printUpdateList.xml && break; sleep 0.5; done

case "${1:-}" in
  test)
    xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" dotnet test BelmeDex.sln --no-build
    ;;
  start)
    cd BelmeDex/src/bin/Debug
    if [ -n "${DISPLAY:-}" ]; then mono BelmeDex.exe; else xvfb-run -a -s "-screen 0 1280x800x24" mono BelmeDex.exe; fi
    ;;
  *)
    echo "usage: ./run.sh test | start" >&2
    exit 2
    ;;
esac
