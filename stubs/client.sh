#!/bin/sh
# Stand-in for a Windows client program (Riot Client, Steam, a launcher, a custom platform's exe).
# Copy it under the real client's file name, e.g. RiotClientServices.exe or steam.exe, and make the
# copy executable. Each start appends "file name|arguments|working directory" to client.log beside
# the copy, then exits.
printf '%s|%s|%s\n' "$(basename "$0")" "$*" "$(pwd)" >> "$(dirname "$0")/client.log"
