#!/usr/bin/env bash
# Starts the Pulse configuration wizard against the stand-ins, on $DISPLAY or, without one, under Xvfb.
# The run folder run/wizard is kept between starts: delete it to begin again.
RUN="$(cd "$(dirname "$0")" && pwd)/run/wizard"
source "$(dirname "$0")/setup.sh"
exe="$ROOT/src/bin/Debug/net48/TELTATRO.InstallFeedbackServerKit.exe"
if [ -n "${DISPLAY:-}" ]; then
	exec env "ProgramFiles(x86)=$RUN/Program Files (x86)" mono "$exe"
else
	exec env "ProgramFiles(x86)=$RUN/Program Files (x86)" xvfb-run -a mono "$exe"
fi
