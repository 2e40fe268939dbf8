#!/bin/bash
# Builds WebForums and starts what it needs, then returns once the site answers:
# PostgreSQL (making the database, its login and the schema when they are missing),
# the SMTP stand-in from stubs/ (mail lands in /tmp/webforums-mail),
# fastcgi-mono-server4 serving web/, and nginx on http://127.0.0.1:8080/
set -e
cd "$(dirname "$0")"
dotnet build src --nologo -v q

pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
sql() { runuser -u postgres -- psql -qtAc "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'webforums'")" = 1 ] || sql "CREATE ROLE webforums LOGIN PASSWORD 'webforums'"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname = 'webforums'")" = 1 ] || sql "CREATE DATABASE webforums OWNER webforums"
PGPASSWORD=webforums PGOPTIONS='-c client_min_messages=warning' psql -q -h localhost -U webforums -f src/WebForums.sql webforums

pgrep -f stubs/smtp_server.py >/dev/null || setsid python3 stubs/smtp_server.py 2525 /tmp/webforums-mail >/tmp/webforums-smtp.log 2>&1 &

pkill -f fastcgi-mono-server4 || true
setsid fastcgi-mono-server4 /applications=/:"$PWD/web" /socket=tcp:127.0.0.1:9000 >/tmp/webforums-fastcgi.log 2>&1 &
nginx -c "$PWD/nginx.conf" -s reload 2>/dev/null || nginx -c "$PWD/nginx.conf"

for i in $(seq 90); do
	curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && exit 0
	sleep 1
done
echo "the site did not answer; see /tmp/webforums-fastcgi.log" >&2
exit 1
