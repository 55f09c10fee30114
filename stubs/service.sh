#!/bin/bash
# Stand-in for the Windows service manager, for the ObdaLor service (LandeRen.exe); the README
# and ElleTor's ServiceController stand-in both use it.
#   service.sh install [LandeRen.exe]  records the exe where Windows keeps it (HKLM\SYSTEM\
#                                      CurrentControlSet\Services\ObdaLor, value ImagePath)
#   service.sh start [LandeRen.exe]    runs it under mono-service, as Windows runs a service
#   service.sh stop                    stops it
# start runs the service in a private mount namespace, with an X display (Mono's WinForms needs
# one), through a link to Mono's mono-service.exe beside LandeRen.exe, so that, as on Windows,
# Application.ExecutablePath lies in the service's folder (settings.xml and LandeRen.log). Once Mono has started (its pid is in the lock file), every mount below / that is no
# disk file system (nodev in /proc/filesystems: proc, sysfs, tmpfs, cgroup ...) is unmounted
# there, so the walk from / sees the disks' files only, as on a Windows drive.
set -e
here=$(cd "$(dirname "$0")" && pwd)
exe=$(readlink -f "${2:-$here/LandeRen.exe}")
name=ObdaLor
lock=/tmp/$name.lock
running() { [ -f $lock ] && kill -0 "$(cat $lock)" 2>/dev/null; }
case "$1" in
install)
    csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\$name\", \"ImagePath\", \"$exe\");"
    ;;
start)
    running && exit 0
    rm -f $lock
    if [ -z "$DISPLAY" ]; then
        export DISPLAY=:99
        [ -e /tmp/.X11-unix/X99 ] || { setsid Xvfb :99 -nolisten tcp >/dev/null 2>&1 & sleep 1; }
    fi
    export MONO_IOMAP=all
    cd "$(dirname "$exe")"
    ln -sf /usr/lib/mono/4.5/mono-service.exe mono-service.exe
    setsid unshare -m --propagation private bash -c '
        nodev=$(awk "\$1 == \"nodev\" {print \$2}" /proc/filesystems)
        mounts=$(awk -v nodev=" $(echo $nodev) " "\$2 != \"/\" && index(nodev, \" \" \$3 \" \") {print \$2}" /proc/self/mounts | sort -r)
        mono mono-service.exe -l:'$lock' -n:'$name' "'"$exe"'" &
        while [ ! -s '$lock' ] && kill -0 $! 2>/dev/null; do sleep 0.05; done
        for m in $mounts; do umount -l "$m" 2>/dev/null || true; done
        wait' >/dev/null 2>&1 < /dev/null &
    for i in $(seq 100); do running && exit 0; sleep 0.1; done
    echo "$name did not start" >&2; exit 1
    ;;
stop)
    running || exit 0
    kill "$(cat $lock)"
    for i in $(seq 100); do running || { rm -f $lock; exit 0; }; sleep 0.1; done
    echo "$name did not stop" >&2; exit 1
    ;;
*)
    echo "usage: $0 install|start|stop [LandeRen.exe]" >&2; exit 2
    ;;
esac
