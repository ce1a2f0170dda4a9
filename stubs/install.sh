#!/bin/sh
# Lays out an install folder from the built solution (run `dotnet build Tvsu.sln` first) and
# registers it as InstallationDir in Mono's registry: stubs/install.sh DIR
set -e
here="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$here")"
mkdir -p "$1"
dir="$(cd "$1" && pwd)/"
cp "$root"/003_ConfigScheduledTask/bin/Debug/net48/*.exe "$root"/003_ConfigScheduledTask/bin/Debug/net48/*.dll \
   "$root"/003_ConfigScheduledTask/bin/Debug/net48/*.xml "$here"/tvsuShim/bin/Debug/net48/tvsuShim.exe "$dir"
"$here/bin/reg.exe" add 'HKLM\SOFTWARE\Evritra\System Update' /v InstallationDir /t REG_SZ /d "$dir" /f
