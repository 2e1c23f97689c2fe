#!/usr/bin/env bash
# 安装缺少的依赖，构建，在 Xvfb 下跑测试
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
cd "$here"

missing=""
for p in mono-devel libmono-system-windows-forms4.0-cil libmono-system-management4.0-cil xvfb xauth fonts-noto-cjk; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

dotnet build tests/PcCheck.Tests.csproj -c Release -nologo -v q

# Mono 会往注册表目录里写标记文件：用一份副本，样本本身不动
export PATH="$here/stubs/sample-pc:$PATH"   # netsh 替身
export MONO_REGISTRY_PATH=$(mktemp -d)
cp -r stubs/sample-pc/registry/. "$MONO_REGISTRY_PATH"
home=$(mktemp -d)   # 样本用户目录：.mono/registry 是 CurrentUser 注册表
cp -r stubs/sample-pc/home/. "$home"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
status=0
HOME="$home" xvfb-run -a mono "$runner" tests/bin/Release/net48/PcCheck.Tests.dll -noshadow 2>&1 | tee "$log" || status=$?
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tail -n 1)
rm -f "$log"
if [ -z "$summary" ]; then echo "0 passed, 1 failed"; exit 1; fi
read -r total errors failed skipped <<<"$(echo "$summary" | tr -dc '0-9 ' | tr -s ' ')"
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
exit $status
