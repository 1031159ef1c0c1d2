#!/usr/bin/env bash
# Lays the built site out in a folder of its own (default out/site): markup, views, Content,
# Scripts, Images and bin, plus PrecompiledApp.config and one .compiled file per precompiled page.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
site=${SITE_DIR:-$root/out/site}
config=${CONFIGURATION:-Debug}
rm -rf "$site"
mkdir -p "$site/bin" "$site/Scripts/kendo/2023.1.117" "$site/Content/kendo/2023.1.117"
cp -r "$root/013_StatusWebWebsite/site/." "$site/"
cp "$root/StatusWebPages/bin/$config/"*.dll "$site/bin/"
# The sign-in stand-in for advapi32's LogonUser (host/start.sh puts bin on LD_LIBRARY_PATH).
gcc -shared -fPIC -O2 -o "$site/bin/libadvapi32.so" "$root/stubs/SignIn/logonuser.c"

# Precompiled pages: virtual path and class in the App_Web_StatusWeb assembly.
while read -r path type; do
  [ -n "$path" ] || continue
  name=$(echo "$path" | tr '/' '.' | sed 's/^\.//')
  printf '<?xml version="1.0" encoding="utf-8"?>\n<preserve resultType="3" virtualPath="%s" hash="1" filehash="1" flags="110000" assembly="App_Web_StatusWeb" type="%s">\n</preserve>\n' \
    "$path" "$type" > "$site/bin/$name.compiled"
done < "$root/host/pages.txt"

# Browser side from npm (npm install at the root).
nm=$root/node_modules
cp "$nm/jquery/dist/jquery.js" "$site/Scripts/jquery-3.6.1.js"
cp "$nm/signalr/jquery.signalR.min.js" "$site/Scripts/jquery.signalr-2.4.3.min.js"
cp "$nm/@progress/kendo-ui/umd/kendo.all.min.js" "$nm/@progress/kendo-ui/umd/kendo.aspnetmvc.min.js" "$site/Scripts/kendo/2023.1.117/"
cp -r "$nm/@progress/kendo-ui/css/web/kendo.common.min.css" "$nm/@progress/kendo-ui/css/web/kendo.default.min.css" \
  "$nm/@progress/kendo-ui/css/web/Default" "$site/Content/kendo/2023.1.117/"

# Missing art is a blank placeholder image.
for name in $(cat "$root/host/images.txt" "$root/stubs/Agents/icons.txt" 2>/dev/null); do
  cp "$site/Images/Blank.png" "$site/Images/$name"
done
cp "$site/Images/Blank.png" "$site/favicon.ico"
echo "$site"
