#!/bin/sh
# GetDuration.bat INPUT OUT: ffmpeg's report on INPUT, with its "Duration:" line, into OUT.
ffmpeg -hide_banner -i "$1" 2>"$2"
