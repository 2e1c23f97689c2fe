#!/usr/bin/env bash
# 在样本电脑（stubs/sample-pc）上启动明远电脑体检：./start.sh [--page KEY] [--no-scan] [--scroll-bottom]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/src/bin/Release/net48/PcCheck.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$here/src" "$here/stubs/System.Management" -name '*.cs' -newer "$exe")" ]; then
    dotnet build "$here/src/PcCheck.csproj" -c Release -nologo -v q >&2
fi
sample="$here/stubs/sample-pc"
export WMI_DATA="$sample/wmi.ini"
# Mono 会往注册表目录里写标记文件：用一份副本，样本本身不动
export MONO_REGISTRY_PATH=$(mktemp -d)
cp -r "$sample/registry/." "$MONO_REGISTRY_PATH"
exec mono "$exe" "$@"
