# Sourced by test.sh and start.sh: installs the Debian packages that are missing, builds,
# and points the Windows stand-in at the run folder RUN (a fresh copy of stubs/Windows and its own registry).
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build "$ROOT/tests/TELTATRO.InstallFeedbackServerKit.Tests.csproj" -nologo -v q -clp:ErrorsOnly

if [ ! -d "$RUN/Windows" ]; then
	mkdir -p "$RUN"
	cp -r "$ROOT/stubs/Windows" "$RUN/Windows"
fi
export SystemRoot="$RUN/Windows" SystemDrive="$RUN" MONO_REGISTRY_PATH="$RUN/registry"
export ProgramFiles="$RUN/Program Files" WINDOWS_VERSION="${WINDOWS_VERSION:-6.3}"
