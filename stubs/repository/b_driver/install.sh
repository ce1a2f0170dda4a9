#!/bin/sh
# Installer of the sample package b_driver: leaves b_driver.installed in the program data folder.
echo "installed with $*" > "$ALLUSERSPROFILE/b_driver.installed"
