#!/usr/bin/env bash
# Builds the solution and runs all tests on a clean checkout, installing what is missing:
# Debian's Mono, fastcgi-mono-server4 and nginx, and the sample accounts (the site tests lay the
# site out with host/layout.sh, which installs the npm packages).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null || ! command -v gcc >/dev/null; then
  $sudo apt-get update
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y mono-complete mono-fastcgi-server4 nginx-light gcc
fi
$sudo bash host/accounts.sh
dotnet build StatusWeb.sln
dotnet test StatusWeb.sln --no-build
