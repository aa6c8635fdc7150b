#!/usr/bin/env bash
# Stand-in for the user's desktop, to run DescargaCFDI (and its tests) here. Runs the command it is
# given; with no DISPLAY, first starts Xvfb with the openbox window manager (WinForms needs a display,
# Chrome's Window.Maximize() a window manager). As root, the command runs in a user namespace as an
# ordinary user, since Chromium will not start its sandbox as root.
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s '-screen 0 1280x1024x24' env ESCRITORIO_OPENBOX=1 "$0" "$@"
fi
if [ -n "${ESCRITORIO_OPENBOX:-}" ]; then
  unset ESCRITORIO_OPENBOX
  openbox >/dev/null 2>&1 &
  sleep 1
fi
if [ "$(id -u)" = 0 ]; then
  exec unshare -U --map-user=1000 --map-group=1000 "$@"
fi
exec "$@"
