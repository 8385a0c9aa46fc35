#!/usr/bin/env bash
# Stand-in for the Windows time zone names: the program finds zones by their Windows ids
# ("Eastern Standard Time"), which Mono looks up as files under /usr/share/zoneinfo. This links
# each Windows id to the zone of the same rules there. Run as root.
set -euo pipefail
zoneinfo=/usr/share/zoneinfo
while IFS='|' read -r windows iana; do
  [ -e "$zoneinfo/$iana" ] && ln -sfn "$zoneinfo/$iana" "$zoneinfo/$windows"
done <<'ZONES'
Eastern Standard Time|America/New_York
Central Standard Time|America/Chicago
Mountain Standard Time|America/Denver
US Mountain Standard Time|America/Phoenix
Pacific Standard Time|America/Los_Angeles
Alaskan Standard Time|America/Anchorage
Hawaiian Standard Time|Pacific/Honolulu
Atlantic Standard Time|America/Halifax
Newfoundland Standard Time|America/St_Johns
Canada Central Standard Time|America/Regina
GMT Standard Time|Europe/London
ZONES
