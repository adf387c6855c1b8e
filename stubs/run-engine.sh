#!/usr/bin/env bash
# Starts the stand-in servers (kiosk services, ticket controller), builds the sample ticket
# catalogue into the engine's data folder when it has none, then runs the kiosk engine stand-in
# with the arguments given; the servers stop when the engine ends. Their output goes to
# kiosk-server.log and ticket-server.log in the current folder.
set -eu
root="$(cd "$(dirname "$0")/.." && pwd)"
export MONO_IOMAP=all
mono "$root/stubs/KioskServicesServer/bin/Debug/KioskServicesServer.exe" > kiosk-server.log 2>&1 &
kiosk=$!
mono "$root/stubs/TicketServer/bin/Debug/TicketServer.exe" > ticket-server.log 2>&1 &
tickets=$!
trap 'kill $kiosk $tickets 2>/dev/null' EXIT
[ -f "$root/stubs/KioskEngine/bin/data/tickets-profile.data" ] ||
  mono "$root/Brarito.TicketServices/tools/TicketCatalogue/bin/Debug/TicketCatalogue.exe" --kiosk 1001 "$root/stubs/KioskEngine/bin/data" > /dev/null
sleep 2
xvfb-run -a mono "$root/stubs/KioskEngine/bin/Debug/KioskEngine.exe" "$@"
