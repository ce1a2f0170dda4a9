#!/bin/sh
# Installer of the sample package c_installed: leaves installed.flag in its folder.
echo "installed with $*" > installed.flag
