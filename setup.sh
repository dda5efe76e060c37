# Sourced by test.sh and start.sh: installs the Debian packages that are missing, builds,
# and points the Windows stand-in at the run folder RUN (a fresh copy of stubs/Windows and its own registry).
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build "$ROOT/tests/TELTATRO.InstallFeedbackServerKit.Tests.csproj" -nologo -v q -clp:ErrorsOnly
dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj" -nologo -v q -clp:ErrorsOnly

# PostgreSQL behind the SQL Server stand-in, with its "sa" login
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
if [ -z "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'sa'\"")" ]; then
	su postgres -c "psql -qc \"CREATE ROLE sa LOGIN SUPERUSER PASSWORD 'Pulse-Sql1'\""
fi
export SQL_SERVER_HOSTNAME=localhost SQL_BROWSER_ADDRESS=127.0.0.1
if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
	mkdir -p "$RUN"
	dotnet "$ROOT/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" >"$RUN/sqlserver.log" 2>&1 &
	SQLSERVER_PID=$!
	for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
fi

if [ ! -d "$RUN/Windows" ]; then
	mkdir -p "$RUN"
	cp -r "$ROOT/src/bin/Debug/net48/Windows" "$RUN/Windows"
fi
export SystemRoot="$RUN/Windows" SystemDrive="$RUN" MONO_REGISTRY_PATH="$RUN/registry"
export ProgramFiles="$RUN/Program Files" WINDOWS_VERSION="${WINDOWS_VERSION:-6.3}"
