#!/usr/bin/env bash
# Installs what is missing (Mono runs the net48 tests on Linux), builds every part and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel
fi
dotnet test Brirodor.slnx
