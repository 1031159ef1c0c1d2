#!/usr/bin/env bash
# Creates the sample local accounts of stubs/SignIn/accounts.txt and their groups (as root):
# swoperator in swoperators and swviewers, swviewer in swviewers. The agents' sample data grants
# these groups their rights.
set -eu
for g in swviewers swoperators; do getent group "$g" >/dev/null || groupadd "$g"; done
getent passwd swoperator >/dev/null || useradd -M -s /usr/sbin/nologin -G swoperators,swviewers swoperator
getent passwd swviewer >/dev/null || useradd -M -s /usr/sbin/nologin -G swviewers swviewer
