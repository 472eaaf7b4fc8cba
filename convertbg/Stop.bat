#!/bin/sh
# bin/Stop.bat: ends this app folder's conversion (convertbg, its scripts and their ffmpeg) and
# removes its mutex and leftover, so that the page shows no conversion running.
d=$(cd "$(dirname "$0")/.." && pwd)
pkill -f "$d/(convertbg\.exe|bat/)"
pkill -f "^ffmpeg .*$d/"
rm -f "$d/temp/convert.mutex" "$d/temp/tmp.3g2"
