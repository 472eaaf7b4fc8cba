#!/bin/sh
# DelTmp.bat: deletes temp/tmp.3g2, the leftover of a broken run.
rm -f "$(dirname "$0")/../temp/tmp.3g2"
