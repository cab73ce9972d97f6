#!/usr/bin/env python3
"""Stand-in for the accounting system's installation: writes the HKLM registry value DirectorioBase
(through the regedit stand-in) and lays out the demo companies below it, each a folder with its
company database (empresa.db, from empresa.sql).

Usage: setup_comercial.py [--reset] [BASE]   (BASE defaults to /opt/Compac/Empresas)
--reset lays the demo companies out anew."""
import os, sqlite3, subprocess, sys, tempfile

HERE = os.path.dirname(os.path.abspath(__file__))
COMPANIES = [("adDEMO", "Empresa Demo", "EDE010101AB1"), ("adDEMO2", "Empresa Demo Dos", "EDD020202CD2")]
KEY = r"HKEY_LOCAL_MACHINE\SOFTWARE\Computación en Acción, SA CV\CONTPAQ I COMERCIAL"


def create_company(folder, name, rfc, reset=False):
    db = os.path.join(folder, "empresa.db")
    if os.path.exists(db) and not reset:
        return db
    os.makedirs(folder, exist_ok=True)
    if os.path.exists(db):
        os.remove(db)
    con = sqlite3.connect(db)
    with open(os.path.join(HERE, "empresa.sql"), encoding="utf-8") as f:
        con.executescript(f.read())
    con.execute("INSERT INTO admParametros (CNOMBREEMPRESA, CRFCEMPRESA) VALUES (?, ?)", (name, rfc))
    con.commit()
    con.close()
    return db


def main():
    args = [a for a in sys.argv[1:] if a != "--reset"]
    base = os.path.abspath(args[0] if args else "/opt/Compac/Empresas")
    for folder, name, rfc in COMPANIES:
        create_company(os.path.join(base, folder), name, rfc, "--reset" in sys.argv)
    with tempfile.NamedTemporaryFile("w", suffix=".reg", delete=False, encoding="utf-8") as reg:
        reg.write('Windows Registry Editor Version 5.00\n\n[%s]\n"DirectorioBase"="%s"\n' % (KEY, base.replace("\\", "\\\\")))
    subprocess.run([os.path.join(HERE, "path", "regedit.exe"), "/s", reg.name], check=True)
    os.remove(reg.name)
    print("DirectorioBase:", base)


if __name__ == "__main__":
    main()
