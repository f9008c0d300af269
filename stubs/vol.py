#!/usr/bin/env python3
# Stand-in for Volatility's vol.py (VolatilityPath), which this machine lacks. With --info it prints
# "<profile name> - <description>" for each profile zip in the linux and mac overlay folders beside it;
# otherwise it prints what it was asked.
import glob
import os
import sys

here = os.path.dirname(os.path.abspath(__file__))
if '--info' in sys.argv[1:]:
    print('Profiles')
    print('--------')
    for kind in ('linux', 'mac'):
        for zip_file in sorted(glob.glob(os.path.join(here, 'volatility', 'plugins', 'overlays', kind, '*.zip'))):
            name = os.path.splitext(os.path.basename(zip_file))[0]
            print('%s%sx64 - A Profile for %s %s x64' % (kind.capitalize(), name, kind.capitalize(), name))
else:
    print('Volatility stand-in asked: ' + ' '.join(sys.argv[1:]))
