#!/bin/sh
# Stand-in for a data feed and broker site (no real site is reached): installs the stand-in site
# and its sample files into the program's app data folder, where the program finds the *.site
# files it loads (App._initSites). FEED is the feed and broker (login: demo / demo123); YAHOO
# and CBOESNAP are the same feed, without login and without trading, under the fixed source IDs
# the program names, serving only what the program asks those IDs for: YAHOO the option chains
# (max pain, research), CBOESNAP the depth (the level II default).
# usage: install.sh [APPDATA]   (default: the app data folder of the program on this machine)
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
APPDATA=${1:-"${XDG_DATA_HOME:-$HOME/.local/share}/ChartPattern Trader/AppData"}
mkdir -p "$APPDATA"
python3 "$HERE/make_site.py" "$APPDATA" --id FEED --name "Stand-in Feed"
python3 "$HERE/make_site.py" "$APPDATA" --id YAHOO --name "Stand-in Feed (YAHOO)" --login None --no-trading --subs 130,131,140
python3 "$HERE/make_site.py" "$APPDATA" --id CBOESNAP --name "Stand-in Feed (CBOESNAP)" --login None --no-trading --subs 30
cp "$HERE/feed_prices.csv" "$HERE/feed_news.csv" "$HERE/feed_users.txt" "$APPDATA/"
