#!/usr/bin/env python3
# Stand-in for a data feed and broker site (no real site is reached): packs the stand-in script
# FeedSite.cs and a site header into a <ID>.site file the way the program reads site files
# (App._initSites / MTFiles.LoadAppFile): "MTFH", the length of the section table (Int32, little
# endian), the section table (MTFileHeader XML), then section 0 (the header, "//" lines holding
# the SiteSettingsGeneric XML) and section 1 (the script). Both sections are stored as clear
# text (CryptType NONE), so nothing is encrypted or decoded.
#
# usage: make_site.py OUTDIR [--id FEED] [--name NAME] [--login User|None] [--no-trading] [--subs 30,...]
import argparse, os, re, struct, sys
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
ENUMS = os.path.join(HERE, "..", "..", "PRIRONOR.Shared", "src", "Shared", "ShEnums.cs")

# the data kinds the stand-in serves (values of StreamerSymbolSubType)
DATA_VALUES = {10, 20, 30, 40, 50, 55, 60, 70, 80, 81, 82, 90, 91, 92, 93, 100, 130, 131, 140}
TRADE_VALUES = {110, 120}


def sub_type_names(values):
    """Every name (aliases too) of StreamerSymbolSubType whose value is in values."""
    src = open(ENUMS, encoding="utf-8").read()
    body = re.search(r"enum StreamerSymbolSubType\s*:\s*long\s*\{(.*?)\n\s*\}", src, re.S).group(1)
    body = re.sub(r"//[^\n]*", "", body)
    body = re.sub(r"\[[^\]]*\]", "", body)
    known, names = {}, []
    for part in body.split(","):
        part = part.strip()
        if not part:
            continue
        m = re.match(r"(\w+)\s*=\s*(.+)$", part, re.S)
        if not m:
            continue
        name, expr = m.group(1), m.group(2).strip()
        try:
            value = int(expr, 0)
        except ValueError:
            value = known.get(expr)
        if value is None:
            continue
        known[name] = value
        if value in values:
            names.append(name)
    return names


def header_xml(site_id, name, login, trading, subs):
    fields = [
        ("ID", site_id), ("Name", name), ("ShortName", name),
        ("Description", "Stand-in market data feed%s: quotes, depth, backfill, news and option chains from the sample files" % (" and broker" if trading else "")),
        ("Version", "1.0.0.0"),
        ("SupportedSubs", "|" + "|".join(subs) + "|"),
        ("LoginType", login),
        ("TradingLoginType", login),
    ]
    xml = ['<?xml version="1.0" encoding="utf-8"?>', "<SiteSettingsGeneric>"]
    xml += ["  <%s>%s</%s>" % (k, escape(v), k) for k, v in fields]
    xml.append("</SiteSettingsGeneric>")
    return "\n".join("//" + line for line in xml) + "\n"


def envelope(sections):
    items, offset = [], 0
    for data in sections:
        items.append("<MTFileHeaderSection><StartOffset>%d</StartOffset><Length>%d</Length><Compressed>false</Compressed>"
                     "<CryptType>NONE</CryptType><TypeClear>STR</TypeClear><TypeCrypt>STR</TypeCrypt></MTFileHeaderSection>" % (offset, len(data)))
        offset += len(data)
    table = ('<?xml version="1.0" encoding="utf-8"?><MTFileHeader><Items>' + "".join(items) + "</Items></MTFileHeader>").encode("utf-8")
    return b"MTFH" + struct.pack("<i", len(table)) + table + b"".join(sections)


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("outdir")
    ap.add_argument("--id", default="FEED")
    ap.add_argument("--name", default="Stand-in Feed")
    ap.add_argument("--login", default="User", choices=["User", "None"])
    ap.add_argument("--no-trading", action="store_true")
    ap.add_argument("--subs", help="only these data kinds (values of StreamerSymbolSubType, comma separated)")
    a = ap.parse_args()
    trading = not a.no_trading
    data = {int(v) for v in a.subs.split(",")} if a.subs else DATA_VALUES
    subs = sub_type_names(data | (TRADE_VALUES if trading else set()))
    header = header_xml(a.id, a.name, a.login, trading, subs).encode("utf-8")
    script = open(os.path.join(HERE, "FeedSite.cs"), "rb").read()
    os.makedirs(a.outdir, exist_ok=True)
    # lower case: the program lower-cases the names of the site files it finds
    out = os.path.join(a.outdir, a.id.lower() + ".site")
    with open(out, "wb") as f:
        f.write(envelope([header, script]))
    print(out)


if __name__ == "__main__":
    sys.exit(main())
