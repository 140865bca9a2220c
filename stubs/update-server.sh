#!/usr/bin/env bash
# Stands in for the upgrader's update server: serves the built program under the path that LanviTec asks for
# (<updateUrl>/net4/<file>) with Python's http.server on 127.0.0.1. Names the build does not make are placeholders.
set -euo pipefail
cd "$(dirname "$0")/.."
port="${1:-8765}"
root="${UPDATE_ROOT:-/tmp/update-server}"
dir="$root/software/zly/upgrader/2.0.2.1/net4"
out=GarroRa/bin/Debug/net48
mkdir -p "$dir"
for name in AxInterop.CELL50LibU.dll ImageComboBox.dll Interop.CELL50LibU.dll itextsharp.dll log4net.dll Newtonsoft.Json.dll \
    NY.CellV2.dll NY.Common.dll BraroRiaV2.dll NYAppCommonV2.dll stdole.dll 云上资料编制软件.exe 云上资料编制软件.exe.config; do
  if [ -f "$out/$name" ]; then cp "$out/$name" "$dir/$name"; else echo "placeholder for $name" > "$dir/$name"; fi
done
exec python3 -m http.server "$port" --bind 127.0.0.1 --directory "$root"
