#!/usr/bin/env bash
# Builds everything, starts the API stand-in with an account and the example site under the web server stand-in.
set -e
cd "$(dirname "$0")/.."
dotnet build MarketingAutomation.slnx -v q -nologo
mono stubs/ApiServer/bin/Debug/net48/ApiStandIn.exe 18431 admin@example.com secret userkey1 favourite_colour 3600 &
API=$!
trap 'kill $API' EXIT
cat <<TEXT
Account to type in on the admin page: email admin@example.com, password secret, API user key userkey1
Admin:           http://127.0.0.1:8080/Admin.aspx
Form:            http://127.0.0.1:8080/Form.aspx
Personalisation: http://127.0.0.1:8080/Personalisation.aspx
TEXT
mono example/bin/WebHostStandIn.exe 8080 example
