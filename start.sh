#!/usr/bin/env bash
# 在样本电脑（stubs/sample-pc）上启动明远电脑体检：./start.sh [--page KEY] [--no-scan] [--scroll-bottom]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/src/bin/Release/net48/PcCheck.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$here/src" "$here/stubs/System.Management" \( -name '*.cs' -o -name App.config \) -newer "$exe")" ]; then
    dotnet build "$here/src/PcCheck.csproj" -c Release -nologo -v q >&2
fi
sample="$here/stubs/sample-pc"
export WMI_DATA="$sample/wmi.ini"
export PATH="$sample:$PATH"
# Mono 会往注册表目录里写标记文件：用一份副本，样本本身不动
export MONO_REGISTRY_PATH=$(mktemp -d)
cp -r "$sample/registry/." "$MONO_REGISTRY_PATH"
home=$(mktemp -d)   # 样本用户目录：.mono/registry 是 CurrentUser 注册表
cp -r "$sample/home/." "$home"

# 本机论坛地址没人应答时，临时起一个本地 HTTP 服务当论坛
url=$(sed -n 's/.*key="ForumUrl" value="\([^"]*\)".*/\1/p' "$here/src/App.config")
case "$url" in
    http://localhost:*|http://127.0.0.1:*)
        if ! python3 -c 'import sys, urllib.request; urllib.request.urlopen(sys.argv[1], timeout=2)' "$url" 2>/dev/null; then
            port=$(python3 -c 'import sys, urllib.parse; print(urllib.parse.urlparse(sys.argv[1]).port or 80)' "$url")
            python3 -m http.server "$port" --bind 127.0.0.1 --directory "$(mktemp -d)" >/dev/null 2>&1 &
            server=$!
            trap 'kill $server' EXIT
            sleep 1
        fi
        ;;
esac

HOME="$home" mono "$exe" "$@"
