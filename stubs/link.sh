#!/bin/sh
# Brings up (up) or takes down (down) the veth pair plk0-plk1 that the program and the
# POWERLINK node stand-in talk over. IPv6 is off on both ends so the link stays quiet.
set -e
case "$1" in
up)
    ip link show plk0 >/dev/null 2>&1 || ip link add plk0 type veth peer name plk1
    for dev in plk0 plk1; do
        sysctl -q -w net.ipv6.conf.$dev.disable_ipv6=1
        ip link set $dev up
    done
    ;;
down)
    ip link del plk0 2>/dev/null || true
    ;;
*)
    echo "usage: $0 up|down" >&2
    exit 2
    ;;
esac
