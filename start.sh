#!/usr/bin/env bash
# The start command: builds every project, then starts the host, which assembles the site folder
# (stubs/Host/bin/Debug/site) from the parts of the build and prints the site's and Central
# Administration's URLs. Arguments are the host's Name=value settings (see README), e.g.
#   bash start.sh ContentPort=8080 AdminPort=8081 SPFarmDataFile=$HOME/.cysarix/farm.xml
set -eu
cd "$(dirname "$0")"
dotnet build CysaRix.sln -nologo -v q -clp:ErrorsOnly
exec mono stubs/Host/bin/Debug/CysaRix.Host.exe "$@"
