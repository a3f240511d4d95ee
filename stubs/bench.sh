#!/usr/bin/env bash
# The bench: two network namespaces joined by a veth pair, the computer's side and the phone's
# side, each with a default route, so the program's UDP broadcasts never leave them. It starts the
# stand-ins, runs the given command on the computer's side with stubs/bin on PATH, and on exit
# stops what it started, by id, and removes what it made.
#   bash stubs/bench.sh COMMAND [ARGS...]
# BENCH_DIR (default: a new temporary folder) holds the run's app data, registry, logs and what the
# web stand-in received (web/); the
# phone stand-in's settings (PHONE_*, stubs/phone/phone.py) pass through. The command gets
# BENCH_PHONE_IP, BENCH_PHONE_PID, BENCH_PHONE_NS and BENCH_DIR; 10.77.0.3 on the phone's side is
# left free for a second phone.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
id=wz$$
pc=${id}pc
phone=${id}ph
run=${BENCH_DIR:-$(mktemp -d /tmp/welviza-bench.XXXXXX)}
mkdir -p "$run/data"
pids=()

cleanup() {
    # each was started in a session of its own: its group goes with it, children included
    for pid in "${pids[@]}"; do kill -- "-$pid" 2>/dev/null || true; done
    # the adb stand-in's port relays
    for file in "$run"/adb/forward-*.pid; do [ -f "$file" ] && kill "$(cat "$file")" 2>/dev/null || true; done
    ip netns del "$pc" 2>/dev/null || true
    ip netns del "$phone" 2>/dev/null || true
    rm -rf "/etc/netns/$pc"
}
trap cleanup EXIT
trap 'exit 143' TERM INT

ip netns add "$pc"
ip netns add "$phone"
ip link add "${id}a" netns "$pc" type veth peer name "${id}b" netns "$phone"
ip -n "$pc" addr add 10.77.0.1/24 dev "${id}a"
ip -n "$phone" addr add 10.77.0.2/24 dev "${id}b"
ip -n "$phone" addr add 10.77.0.3/24 dev "${id}b"
for ns in "$pc" "$phone"; do ip -n "$ns" link set lo up; done
ip -n "$pc" link set "${id}a" up
ip -n "$phone" link set "${id}b" up
ip -n "$pc" route add default dev "${id}a"
ip -n "$phone" route add default dev "${id}b"

# typeperf is a program, so that it is found by its process name
mkdir -p "$run/bin"
gcc -O2 -o "$run/bin/typeperf.exe" "$here/typeperf/typeperf.c"

export PATH="$run/bin:$here/bin:$PATH" MONO_IOMAP=all XDG_DATA_HOME="$run/data" BENCH_DIR="$run"
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$run/registry}"

# the phone
PHONE_BIND=10.77.0.2 PHONE_LOG="$run/phone.log" setsid ip netns exec "$phone" python3 "$here/phone/phone.py" &
pids+=($!)
export BENCH_PHONE_IP=10.77.0.2 BENCH_PHONE_PID=$! BENCH_PHONE_NS="$phone"
for _ in $(seq 50); do grep -qs ready "$run/phone.log" && break; sleep 0.1; done

# the web servers, on the computer's side: their names on 127.0.0.1 in the side's own hosts file,
# a certificate for them from a CA of this run, which Mono is given to trust
names="www.vcam-updates.example res-release.configs.example feedback.example stats.example forms.example www.vcam-home.example docs.vcam-home.example"
web="$run/web"
mkdir -p "$web" "/etc/netns/$pc"
{ echo "127.0.0.1 localhost"; for name in $names; do echo "127.0.0.1 $name"; done; } > "/etc/netns/$pc/hosts"
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$web/ca.key" -out "$web/ca.pem" -days 2 -subj "/CN=welviza bench CA" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -keyout "$web/server.key" -out "$web/server.csr" -subj "/CN=welviza bench web" 2>/dev/null
echo "subjectAltName=$(for name in $names; do printf 'DNS:%s,' "$name"; done | sed 's/,$//')" > "$web/ext"
openssl x509 -req -in "$web/server.csr" -CA "$web/ca.pem" -CAkey "$web/ca.key" -CAcreateserial -days 2 -extfile "$web/ext" -out "$web/server.pem" 2>/dev/null
export XDG_CONFIG_HOME="$run/config"
cert-sync --user "$web/ca.pem" > /dev/null
cp -r "$here/web/release" "$web/release"
mcs -nologo -out:"$web/release/welviza-setup.exe" "$here/web/installer.cs"
WEB_DATA="$web" WEB_RELEASE="$web/release" setsid ip netns exec "$pc" python3 "$here/web/web.py" "$web/server.pem" "$web/server.key" &
pids+=($!)

# the iPhone's usbmux service, on the computer's side
setsid ip netns exec "$pc" python3 "$here/usbmux/usbmuxd.py" &
pids+=($!)

setsid ip netns exec "$pc" "$@" &
pids+=($!)
wait "${pids[-1]}"
