#!/bin/sh
# ./run.sh test  installs what is missing, builds the app folder and runs the tests.
# ./run.sh start installs what is missing, builds the app folder and serves it on 127.0.0.1:8080.
set -e
cd "$(dirname "$0")"
pkgs="mono-runtime libmono-system-web4.0-cil libmono-system-windows-forms4.0-cil libmono-system-configuration4.0-cil
  libmono-system-xml4.0-cil libmono-i18n-cjk4.0-cil binfmt-support mini-httpd ffmpeg procps"
dpkg -s $pkgs >/dev/null 2>&1 || {
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $pkgs
}
for p in convert convertbg FMCGI; do dotnet build $p; done
chmod +x app/*.exe
case "$1" in
test) dotnet test tests ;;
start)
  # The web server runs the .exe files as CGI: the kernel hands them to Mono.
  mountpoint -q /proc/sys/fs/binfmt_misc || mount -t binfmt_misc binfmt_misc /proc/sys/fs/binfmt_misc
  update-binfmts --enable cli
  # As this user, not nobody: the programs write temp/, the data folder and their settings.
  exec mini_httpd -D -h 127.0.0.1 -p 8080 -d app -c '**.exe' -u "$(id -un)" ;;
*) echo "usage: $0 test|start" >&2; exit 2 ;;
esac
