#!/usr/bin/env bash
# Runs the Pulse MSI's custom action as Windows Installer would: ./installer-host.sh install|rollback|uninstall <install folder>
# It works on the wizard's run folder run/wizard (its Windows folder and registry), so it sees what the wizard installed.
RUN="$(cd "$(dirname "$0")" && pwd)/run/wizard"
source "$(dirname "$0")/setup.sh"
dotnet build "$ROOT/examples/InstallerHost/InstallerHost.csproj" -nologo -v q -clp:ErrorsOnly >/dev/null
exec mono "$ROOT/examples/InstallerHost/bin/Debug/net48/InstallerHost.exe" "$@"
