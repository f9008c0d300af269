#!/usr/bin/env bash
# Lays out, in the working directory given, the folders that App.config names and the stand-ins of stubs/:
# EnCase\EnCase.exe, Volatility/vol.py with its overlay folders, python.exe and cmd.exe under the names
# C:\Windows\system32\cmd.exe and C:/Windows/system32/cmd.exe (made here, never committed).
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
cd "$1"
mkdir -p logs eventlog EnPack EnCase Tools RegRipper/plugins Profiles/Linux Profiles/Mac Profiles/Windows \
    Volatility/volatility/plugins/overlays/linux Volatility/volatility/plugins/overlays/mac C:/Windows/system32
ln -sfn "$stubs/EnCase.exe" EnCase/EnCase.exe
ln -sfn "$stubs/vol.py" Volatility/vol.py
ln -sfn "$(python3 -c 'import sys; print(sys.executable)')" python.exe
ln -sfn "$stubs/cmd.exe" C:/Windows/system32/cmd.exe
ln -sfn "$stubs/cmd.exe" 'C:\Windows\system32\cmd.exe'
