#!/bin/sh
# Stand-in of the installer: lays out an install folder from the built solution (run
# `dotnet build Tvsu.sln` first) and registers it in Mono's registry: stubs/install.sh DIR [REPOSITORY]
# DIR gets ConfigScheduledTask.exe with its task templates, Tvsu.exe with its libraries, export script
# and ETW stand-in, the shim, and the stand-in tools that Tvsu runs from its install folder.
# InstallationDir points at DIR, and the repository preference at REPOSITORY (else stubs/repository).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$here")"
mkdir -p "$1"
dir="$(cd "$1" && pwd)/"
out=bin/Debug/net48
cp "$root/ConfigScheduledTask/$out"/*.exe "$root/ConfigScheduledTask/$out"/*.dll \
   "$root/ConfigScheduledTask/$out"/*.xml "$here/tvsuShim/$out/tvsuShim.exe" "$dir"
cp "$root/Tvsu/$out"/*.exe "$root/Tvsu/$out"/*.dll "$root/Tvsu/$out"/*.config \
   "$root/Tvsu/$out"/*.so "$root/Tvsu/$out"/*.ps1 "$dir"
for tool in IA.exe tpisysidsu.exe ApsChk64.exe ApsChk86.exe EnumCD.exe; do cp -L "$here/bin/$tool" "$dir"; done
repository="${2:-$here/repository}"
product='HKLM\SOFTWARE\Evritra\System Update'
"$here/bin/reg.exe" add "$product" /v InstallationDir /t REG_SZ /d "$dir" /f
"$here/bin/reg.exe" add "$product" /v LastLaunchedArgs /t REG_SZ /d "" /f
"$here/bin/reg.exe" add "$product\Preferences" /v RepositoryLocation /t REG_SZ /d "$repository" /f
