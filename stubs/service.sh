#!/bin/bash
# Stand-in for the Windows service manager, for the ObdaLor service (LandeRen.exe); the README
# and ElleTor's ServiceController stand-in both use it.
#   service.sh install [LandeRen.exe]  records the exe where Windows keeps it (HKLM\SYSTEM\
#                                      CurrentControlSet\Services\ObdaLor, value ImagePath)
#   service.sh start [LandeRen.exe]    runs it under mono-service, as Windows runs a service
#   service.sh stop                    stops it (OnStop), ending the process if it lingers
# start runs the service as on a Windows machine, whose drive holds only its disk's files: in a
# private mount namespace it sees / through an overlay of the root file system alone, with the
# disk file systems mounted below / bound in and none of the others (nodev in /proc/filesystems:
# proc, sysfs, tmpfs, cgroup ...); the exe's folder, /tmp (lock file, X socket), the index
# folder and Mono's registry are bound in too. Mono gets /proc and /dev while it starts (it
# checks /proc/self/maps then); once it runs (its pid is in the lock file) they are unmounted and
# the links to folders are removed from the overlay, since Mono's GetDirectories follows links
# and a Windows drive has none. An X display is set (Mono's WinForms needs one), and the host exe
# is a link to Mono's mono-service.exe beside LandeRen.exe, so that, as on Windows,
# Application.ExecutablePath lies in the service's folder (settings.xml, LandeRen.log).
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
        kill -0 $(cat /tmp/.X99-lock 2>/dev/null) 2>/dev/null || { rm -f /tmp/.X99-lock /tmp/.X11-unix/X99; setsid Xvfb :99 -nolisten tcp >/dev/null 2>&1 & sleep 1; }
    fi
    export MONO_IOMAP=all
    cd "$(dirname "$exe")"
    ln -sf /usr/lib/mono/4.5/mono-service.exe mono-service.exe
    mkdir -p /usr/share/OblanexDB
    setsid unshare -m --propagation private bash -c '
        nodev=" $(awk "\$1 == \"nodev\" {print \$2}" /proc/filesystems | tr "\n" " ") "
        disks=$(awk -v nodev="$nodev" "\$2 != \"/\" && !index(nodev, \" \" \$3 \" \") {print \$2}" /proc/self/mounts)
        d=$(mktemp -d) && mount -t tmpfs tmpfs $d && mkdir $d/u $d/w $d/m
        mount -t overlay overlay -o lowerdir=/,upperdir=$d/u,workdir=$d/w $d/m
        for p in $disks "'"$PWD"'" /tmp /usr/share/OblanexDB /etc/mono/registry; do
            [ -e $d/m$p ] || { [ -d $p ] && mkdir -p $d/m$p || touch $d/m$p; }
            mount --bind $p $d/m$p
        done
        # after the binds, so that -xdev keeps out the real folders bound in
        (cd $d/m && find . -xdev -type l -xtype d -print0 > $d/links)
        mount -t proc proc $d/m/proc && mount --rbind /dev $d/m/dev
        chroot $d/m bash -c "cd \"'"$PWD"'\" && exec mono mono-service.exe -l:'$lock' -n:'$name' \"'"$exe"'\"" &
        while [ ! -s '$lock' ] && kill -0 $! 2>/dev/null; do sleep 0.05; done
        umount -l $d/m/proc $d/m/dev
        mknod -m 666 $d/m/dev/random c 1 8 && mknod -m 666 $d/m/dev/urandom c 1 9  # the random source (crypto, sign-ins)
        (cd $d/m && xargs -0 rm -f < $d/links)
        wait' >/dev/null 2>&1 < /dev/null &
    for i in $(seq 300); do running && exit 0; sleep 0.1; done
    echo "$name did not start" >&2; exit 1
    ;;
stop)
    running || exit 0
    pid=$(cat $lock)
    kill $pid
    for i in $(seq 100); do kill -0 $pid 2>/dev/null || { rm -f $lock; exit 0; }; sleep 0.1; done
    kill -9 $pid && rm -f $lock
    ;;
*)
    echo "usage: $0 install|start|stop [LandeRen.exe]" >&2; exit 2
    ;;
esac
