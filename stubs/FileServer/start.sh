#!/bin/bash
# Starts the storage-server stand-in (FileServer.exe under Mono) on http://127.0.0.1:PORT and an HTTPS
# front on https://127.0.0.1:TLSPORT (socat with a self-signed certificate made by openssl now),
# forwarding to it. Both stop together on Ctrl-C or when either ends.
#
# Usage: stubs/FileServer/start.sh PORT TLSPORT FOLDER user:password [user:password ...] [--quota BYTES] [--refuse ext,ext]
# Example: stubs/FileServer/start.sh 8080 8443 /tmp/davroot alice:secret bob:builder --quota 100000000 --refuse exe
set -e
if [ $# -lt 4 ]; then
    sed -n '6,7p' "$0" | sed 's/^# //'
    exit 2
fi
port=$1
tlsport=$2
folder=$3
shift 3

here=$(cd "$(dirname "$0")" && pwd)
exe=${FILESERVER_EXE:-}
if [ -z "$exe" ]; then
    exe=$(ls -t "$here"/bin/*/net48/FileServer.exe 2>/dev/null | head -n 1)
fi
if [ -z "$exe" ]; then
    dotnet build "$here/FileServer.csproj" >&2
    exe=$(ls -t "$here"/bin/*/net48/FileServer.exe | head -n 1)
fi

mkdir -p "$folder"
pem=$(mktemp --suffix=.pem)
openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -keyout "$pem" -out "$pem" 2>/dev/null

mono "$exe" "$port" "$folder" "$@" &
server=$!
socat "OPENSSL-LISTEN:$tlsport,bind=127.0.0.1,reuseaddr,fork,verify=0,cert=$pem" "TCP:127.0.0.1:$port" &
front=$!
trap 'kill $server $front 2>/dev/null; rm -f "$pem"' EXIT INT TERM
echo "http://127.0.0.1:$port/dav/<user>/  and  https://127.0.0.1:$tlsport/dav/<user>/ (self-signed)"
wait -n $server $front
