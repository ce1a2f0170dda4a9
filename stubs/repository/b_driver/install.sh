#!/bin/sh
# Installer of the sample package b_driver: leaves installed.flag in its folder.
echo "installed with $*" > installed.flag
