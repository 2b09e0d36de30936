#!/usr/bin/env bash
# Starts the game-server stand-in (unless one already answers) and the game, pointed at it.
# Type taps on the input: `<object name> <method> [argument]`, e.g. `UILogin Play`, and `quit`.
set -euo pipefail
cd "$(dirname "$0")"
HTTP_PORT=${HTTP_PORT:-8080}
TCP_PORT=${TCP_PORT:-8001}
WS_PORT=${WS_PORT:-8002}
dotnet build -v q -nologo stubs/GameServer >/dev/null
dotnet build -v q -nologo stubs/Player >/dev/null
if ! (exec 3<>/dev/tcp/127.0.0.1/$TCP_PORT) 2>/dev/null; then
	dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --http $HTTP_PORT --tcp $TCP_PORT --ws $WS_PORT --data stubs/GameServer/data > "${SERVER_LOG:-gameserver.log}" 2>&1 &
	trap 'kill $! 2>/dev/null || true' EXIT
	until (exec 3<>/dev/tcp/127.0.0.1/$TCP_PORT) 2>/dev/null; do sleep 0.2; done
fi
export http_proxy=http://127.0.0.1:$HTTP_PORT no_proxy=127.0.0.1,localhost
export TUNERLIFE_LOCAL_PLAYER=${TUNERLIFE_LOCAL_PLAYER-1001;Ivan;Petrov;male}
export TUNERLIFE_PREFS=${TUNERLIFE_PREFS:-playerprefs.json}
dotnet stubs/Player/bin/Debug/net10.0/TunerLifePlayer.dll
