#!/bin/sh
# Installer of the sample package a_viewer: leaves a_viewer.installed in the program data folder.
echo "installed with $*" > "$ALLUSERSPROFILE/a_viewer.installed"
