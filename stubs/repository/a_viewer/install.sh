#!/bin/sh
# Installer of the sample package a_viewer: leaves installed.flag in its folder.
echo "installed with $*" > installed.flag
