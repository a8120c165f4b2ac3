#!/usr/bin/env bash
# Builds the launcher and its stand-ins into bin/, then runs AppStart.exe under Mono once per job,
# each time in a fresh folder, and checks what it started. The error box needs Xvfb.
[ -n "$UNDER_XVFB" ] || UNDER_XVFB=1 exec xvfb-run -a "$0"
cd "$(dirname "$0")/.." && bin=$PWD/bin
dotnet build src -nologo -v q && dotnet build stubs -nologo -v q || exit 1
pass=0 fail=0

# A fresh folder with AppStart.exe and the stand-ins, less the files named.
lay() { cd "$(mktemp -d)" && cp "$bin"/{AppStart,Updater,MelnoVia}.exe . && rm -f "$@"; }
# Waits (20 s at most) for program $1 to record its start, then checks that it got arguments $2.
got() { for n in $(seq 40); do [ -f "$1.started" ] && sleep 0.5 && [ "$(cat "$1.started")" = "$2" ] && return; sleep 0.5; done; return 1; }
# Checks, a few seconds on, that the folder holds just the files named.
only() { sleep 3; [ "$(ls | xargs)" = "$*" ]; }
errorBox() { for w in $(xdotool search --name .); do [ "$(xdotool getwindowname $w)" = 错误 ] && return; done; return 1; }

plain_start() ( lay && mono AppStart.exe /x && got Updater.exe "" && got MelnoVia.exe "" )
com_start() ( lay && mono AppStart.exe -ComServer && got MelnoVia.exe -ComServer )
i_exits_at_once() ( lay && mono AppStart.exe i && only AppStart.exe MelnoVia.exe Updater.exe )
xp_dll_swapped_in() (
  lay && echo xp > NetDimension.NanUI.XP.dll && echo nt6 > NetDimension.NanUI.dll
  mono AppStart.exe /x && got MelnoVia.exe "" && [ ! -e NetDimension.NanUI.XP.dll ] && [ "$(cat NetDimension.NanUI.dll)" = xp ] )
no_updater() ( lay Updater.exe && mono AppStart.exe /x && got MelnoVia.exe "" )
no_main_program() ( lay MelnoVia.exe && mono AppStart.exe /x && got Updater.exe "" && only AppStart.exe Updater.exe Updater.exe.started )
error_box_on_failed_start() (
  lay && echo text > MelnoVia.exe && { timeout 60 mono AppStart.exe /x & }
  for n in $(seq 40); do errorBox && break; sleep 0.5; done
  errorBox && sleep 1 && kill -0 $! && xdotool key Return && wait $! )

for job in plain_start com_start i_exits_at_once xp_dll_swapped_in no_updater no_main_program error_box_on_failed_start; do
  if $job > /dev/null 2>&1; then pass=$((pass + 1)); echo "ok: $job"; else fail=$((fail + 1)); echo "FAILED: $job"; fi
done
echo "$pass passed, $fail failed"
[ $fail = 0 ]
