#!/bin/sh
# Convert.bat INPUT VB AB FPS START 0 DATE OUTPUT: converts INPUT from START seconds into one 3g2
# segment for phones (MPEG-4 176x144 and AAC, at most 1500 kB) in temp/tmp.3g2, then moves it to
# OUTPUT. ffmpeg's report goes into temp/common.log as it runs, with a progress line every half
# second: "frame=%5d fps=%3d q=%04.1f size=%8dkB time=<seconds> bitrate=%6.1fkbits/s".
log=$(cd "$(dirname "$0")/.." && pwd)/temp/common.log
tmp=${log%/*}/tmp.3g2
echo "$0 $*" >"$log"
ffmpeg -y -nostats -progress pipe:1 -ss "$5" -i "$1" -fs 1500k -s 176x144 -r "$4" -c:v mpeg4 -b:v "$2k" \
  -c:a aac -b:a "$3k" -metadata creation_time="$7" -f 3g2 "$tmp" 2>>"$log" | mawk -W interactive -F= '
{ v[$1] = $2 }
/^progress=/ {
  printf "frame=%5d fps=%3d q=%04.1f size=%8dkB time=%.1f bitrate=%6.1fkbits/s\n", v["frame"], v["fps"],
    v["stream_0_0_q"] < 0 ? 0 : v["stream_0_0_q"], v["total_size"] / 1024, v["out_time_us"] / 1e6, v["bitrate"]
}' >>"$log"
mv "$tmp" "$8"
