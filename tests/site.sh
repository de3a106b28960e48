#!/usr/bin/env bash
# Drives the site with curl as a browser would. Starts it as `make run` does, on ports of its own,
# over a scratch copy of the web root (src/Upload is left as it was), and stops only what it started.
set -u
here=$(cd "$(dirname "$0")/.." && pwd)
port=18081
work=$(mktemp -d)
cp -r "$here/src" "$work/root"
rm -rf "$work/root/Upload" && mkdir "$work/root/Upload"
upload=$work/root/Upload
"$here/serve.sh" "$work/root" $port 19081 > "$work/serve.log" 2>&1 &
server=$!
trap 'kill $server; wait $server; rm -rf "$work"' EXIT
base=http://127.0.0.1:$port
for i in $(seq 60); do
	curl -sf -o /dev/null "$base/download.aspx" && break
	sleep 1
done
passed=0
failed=0
# check NAME COMMAND...: a check passes when the command succeeds
check() {
	local name=$1
	shift
	if "$@"; then
		passed=$((passed + 1)); echo "ok - $name"
	else
		failed=$((failed + 1)); echo "FAIL - $name"
	fi
}
has() { grep -qF -- "$2" <<<"$1"; }
# the name as the pages encode it in download links
encoded() { printf %s "$1" | base64 | sed 's/+/%2b/g; s|/|%2f|g; s/=/%3d/g'; }

page=$(curl -s "$base/download.aspx?filename=$(encoded missing.txt)")
check "download.aspx: a name that isn't there answers the handler's error" has "$page" "Error : "

echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
