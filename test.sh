#!/usr/bin/env bash
# Builds every part, stand-in and test project into bin/, then runs every test assembly listed in XMS.nunit
# with Debian's NUnit 2.6 console under Mono. Results go to TestResult.xml.
set -eu
cd "$(dirname "$0")"
dotnet build XMS.slnx -nologo -v q
nunit-console -nologo -labels -domain=Multiple XMS.nunit -xml=TestResult.xml
