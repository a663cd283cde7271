#!/usr/bin/env bash
# The start: runs the stand-in game server in the background (left running, so a later start finds its players again)
# unless one already answers, then the game, which reads taps from standard input.
cd "$(dirname "$0")/.."
PORT="${GAME_SERVER_PORT:-5080}"
export GAME_SERVER_URL="${GAME_SERVER_URL:-http://127.0.0.1:$PORT/}"
if ! (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
	dotnet build stubs/GameServer/GameServer.csproj -v q -nologo >/dev/null
	nohup dotnet run --no-build --project stubs/GameServer -- "$PORT" > "${TMPDIR:-/tmp}/game-server-$PORT.log" 2>&1 &
	for i in $(seq 1 50); do (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break; sleep 0.2; done
fi
dotnet build example/Example.csproj -v q -nologo >/dev/null && exec dotnet run --no-build --project example
