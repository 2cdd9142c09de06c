#!/usr/bin/env bash
# The one command that builds and passes the tests: starts the site (start.sh) on a free port, waits until it
# answers, runs the tests against it, stops it, and exits with the tests' status.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/Kingdee.BOS.ServiceInterface.Tests -nologo -v quiet || exit 1

# a free port whose next port (FastCGI) is free too
PORT=$(python3 -c '
import socket
for p in range(18080, 19080, 2):
    try:
        for q in (p, p + 1):
            s = socket.socket(); s.bind(("127.0.0.1", q)); s.close()
        print(p); break
    except OSError:
        pass')
mkdir -p .run
PORT=$PORT ./start.sh > .run/site.log 2>&1 &
site=$!
trap 'kill $site 2>/dev/null; wait $site 2>/dev/null' EXIT

url="http://127.0.0.1:$PORT/"
for _ in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' -d '{}' "${url}json/reply/GetAccountVersion")
    [ "$code" != 000 ] && [ "$code" != 502 ] && break
    sleep 1
done
echo "site at $url answers $code"
[ "$code" = 401 ] || { cat .run/site.log; exit 1; }

SI_BASE_URL=$url dotnet test tests/Kingdee.BOS.ServiceInterface.Tests --no-build 2>&1 | tee .run/test.log
status=${PIPESTATUS[0]}
counts=$(grep -oE 'Failed: +[0-9]+, Passed: +[0-9]+, Skipped: +[0-9]+' .run/test.log | tail -1 | grep -oE '[0-9]+' | tr '\n' ' ')
read -r failed passed skipped <<< "$counts"
echo "tests: ${passed:-0} passed, ${failed:-0} failed, ${skipped:-0} skipped"
exit $status
