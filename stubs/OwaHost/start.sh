#!/usr/bin/env bash
# Stand-in OWA host: puts the recall page, its images and the assemblies of bin/ into the OWA
# folder of the Exchange shell stand-in ($EXSHELL_STATE/owa, as InstEx07 -getprops reports it)
# and serves it on http://127.0.0.1:8080/owaRecall.aspx with nginx and mono-fastcgi-server4.
# "start.sh stop" ends both.
set -e
top=$(cd "$(dirname "$0")/../.." && pwd)
state=${EXSHELL_STATE:-$top/bin/exshell}
site=$state/owa
run=$state/run

if [ "$1" = "stop" ]; then
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  exit 0
fi

mkdir -p "$site/bin" "$state/Pickup" "$run"
cp "$top"/src/OwaRecallPage/owaRecall.aspx "$top"/src/OwaRecallPage/*.png "$top"/src/OwaRecallPage/*.gif "$site/"
for dll in OwaRecall OwaRecallHlp RCallTypes rcallwdbnet ZaldeRia.EWS.EX07.SP1 OwaHost; do cp "$top/bin/$dll.dll" "$site/bin/"; done
[ -f "$site/mailbox.xml" ] || cp "$top/stubs/OwaHost/mailbox.xml" "$site/"
sed -e "s|@SITE@|$site|g" -e "s|@PICKUP@|$state/Pickup|g" "$top/stubs/OwaHost/web.config" > "$site/web.config"
sed -e "s|@SITE@|$site|g" -e "s|@RUN@|$run|g" "$top/stubs/OwaHost/nginx.conf" > "$run/nginx.conf"

MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
echo "Open http://127.0.0.1:8080/owaRecall.aspx"
