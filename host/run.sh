#!/usr/bin/env bash
# Starts the server stand-in on a free 127.0.0.1 port, waits for it, runs the host against it (the host reads
# its input lines from this script's stdin), and stops the server when the host ends.
#   host/run.sh                      play: type tap/type/wait/show lines, quit or end of input to stop
#   printf 'wait 15\nshow\n' | host/run.sh
# The server keeps its accounts in $GAME_SERVER_DATA (default: a GameServer folder in the temp folder) and the
# game its PlayerPrefs in $GAME_CLIENT_DATA (default: the engine stand-in's persistent folder), so a second
# start logs the same account back in. $GAME_NEW_PLAYER names the file of a new player's starting state (default:
# the server stand-in's newplayer.json), so a run can begin in a town of its own. $GAME_STAGE marks that account (user
# id or screen name, * for all) as a staging account (the server's --stage).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
out="${TMPDIR:-/tmp}/game-run-build"

dotnet build "$root/stubs/GameServer/GameServer.csproj" -nologo -v q -o "$out/server" >&2
dotnet build "$root/host/Host.csproj" -nologo -v q -o "$out/host" >&2

port_free() { ! (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
port=$(( 20000 + RANDOM % 20000 ))
while ! port_free "$port"; do port=$(( 20000 + RANDOM % 20000 )); done

server_args=(--port "$port")
[ -n "${GAME_SERVER_DATA:-}" ] && server_args+=(--data "$GAME_SERVER_DATA")
[ -n "${GAME_NEW_PLAYER:-}" ] && server_args+=(--newplayer "$(realpath "$GAME_NEW_PLAYER")")
[ -n "${GAME_STAGE:-}" ] && server_args+=(--stage "$GAME_STAGE")
dotnet "$out/server/GameServer.dll" "${server_args[@]}" >&2 &
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT

for _ in $(seq 1 100); do
	port_free "$port" || break
	kill -0 "$server" 2>/dev/null || { echo "the server stand-in did not start" >&2; exit 1; }
	sleep 0.2
done

host_args=(--server "http://127.0.0.1:$port/")
[ -n "${GAME_CLIENT_DATA:-}" ] && host_args+=(--data "$GAME_CLIENT_DATA")
dotnet "$out/host/Host.dll" "${host_args[@]}"
