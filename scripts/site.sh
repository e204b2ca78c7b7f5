#!/usr/bin/env bash
# Builds the site if needed and starts it under Mono (fastcgi-mono-server4 behind nginx) on
# 127.0.0.1:$CHATSYSTEM_PORT (default 8080), or stops it: scripts/site.sh start|stop
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
root=$top/src/ChatSystem
run=$top/.run
port=${CHATSYSTEM_PORT:-8080}

stop() {
    for p in nginx fastcgi; do
        if [ -f "$run/$p.pid" ]; then kill "$(cat "$run/$p.pid")" 2>/dev/null || true; rm -f "$run/$p.pid"; fi
    done
}

case "${1:-start}" in
stop) stop ;;
start)
    stop
    dotnet build "$root/ChatSystem.csproj" -nologo -v q
    mkdir -p "$run" "$root/App_Data/mail" "$root/Profile_Pics" "$root/Content/images/gallery-photo" \
        "$root/Content/images/request_photos" "$root/Content/images/Request_Document" "$root/Content/videos/request_videos" \
        "$root/Content/Group-Media/"{CommentMedia,GroupProfile,documents,images,videos} \
        "$root/Content/TalentPost/"{CommentMedia,PostMedia} "$root/Content/sharedFiles/"{audioVideo,files}
    sed -e "s#@RUN@#$run#g" -e "s#@ROOT@#$root#g" -e "s#@PORT@#$port#g" "$top/scripts/nginx.conf.template" > "$run/nginx.conf"
    rm -f "$run/fastcgi.socket"
    cd "$root"
    nohup fastcgi-mono-server4 /applications=/:"$root" /socket=unix:"$run/fastcgi.socket" \
        /loglevels=Standard /printlog=false < /dev/null > "$run/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    for _ in $(seq 50); do [ -S "$run/fastcgi.socket" ] && break; sleep 0.2; done
    chmod 666 "$run/fastcgi.socket"
    nginx -c "$run/nginx.conf" -p "$run" < /dev/null > "$run/nginx.log" 2>&1
    echo "ChatSystem runs at http://127.0.0.1:$port/"
    ;;
esac
