#!/bin/bash
# Starts DALNOREX with a PBX stand-in: builds both, prepares the folder run/ (a database made
# from the schema, a DALNOREX.config for the chosen link on 127.0.0.1) and starts the program
# there, under xvfb-run when there is no display. The stand-in runs in this terminal: what you
# type goes to the program. Usage: ./start.sh bp|fias|ig|cdr|nfon
set -e
cd "$(dirname "$0")"
dotnet build src -c Release -nologo -v q
dotnet build stubs/Telefonanlage -c Release -nologo -v q
RUN=$PWD/run
mkdir -p "$RUN"
cp src/bin/Release/net48/DALNOREX.exe "$RUN"/
[ -f "$RUN/GDEOBI.mdb" ] || python3 -c 'import sqlite3, sys; sqlite3.connect(sys.argv[1]).executescript(open(sys.argv[2]).read())' "$RUN/GDEOBI.mdb" src/DALNOREX/GDEOBI.sql
PBX="mono stubs/Telefonanlage/bin/Release/net48/Telefonanlage.exe"
ZUERST=pbx
case "${1:-fias}" in
  bp)   LINK="<FIAS>false</FIAS><BP>true</BP><Comport>127.0.0.1:4001</Comport><SendeT>5</SendeT>"; PBX="$PBX bp 4001";;
  fias) LINK="<FIAS>true</FIAS><telanl>AS400</telanl><EIGENE_ADRESSE>127.0.0.1</EIGENE_ADRESSE><IG_BEF_PORT>4002</IG_BEF_PORT>"; PBX="$PBX fias 127.0.0.1 4002"; ZUERST=dalnorex;;
  nfon) LINK="<FIAS>true</FIAS><telanl>NFON</telanl><IG_ADRESS>127.0.0.1</IG_ADRESS><IG_BEF_PORT>4002</IG_BEF_PORT>"; PBX="";;
  ig)   LINK="<FIAS>false</FIAS><IG>true</IG><EIGENE_ADRESSE>127.0.0.1</EIGENE_ADRESSE><IG_ADRESS>127.0.0.1</IG_ADRESS><IG_BEF_PORT>4003</IG_BEF_PORT><IG_CDR_PORT>4004</IG_CDR_PORT>"; PBX="$PBX ig 4003";;
  cdr)  LINK="<FIAS>false</FIAS><IG>true</IG><EIGENE_ADRESSE>127.0.0.1</EIGENE_ADRESSE><IG_ADRESS>127.0.0.1</IG_ADRESS><IG_BEF_PORT>4003</IG_BEF_PORT><IG_CDR_PORT>4004</IG_CDR_PORT>"; PBX="$PBX cdr 127.0.0.1 4004"; ZUERST=dalnorex;;
  *)    echo "Aufruf: $0 bp|fias|ig|cdr|nfon"; exit 2;;
esac
cat > "$RUN/DALNOREX.config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<ApplicationSettings xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
  <GDE_Connectionstring>Provider=Microsoft.Jet.OLEDB.4.0; Data Source=$RUN/GDEOBI.mdb;</GDE_Connectionstring>
  <logging>true</logging><LogPfad>$RUN</LogPfad><GspDatenAnz>true</GspDatenAnz><SendeDatenAnz>true</SendeDatenAnz><LinkDatenAnz>true</LinkDatenAnz>
  $LINK
</ApplicationSettings>
XML
export LANG=de_AT.UTF-8 MONO_IOMAP=all
starte() {
  cd "$RUN"
  if [ -n "$DISPLAY" ]; then exec mono DALNOREX.exe; else exec xvfb-run -a -s "-screen 0 1280x800x24" mono DALNOREX.exe; fi
}
if [ "$ZUERST" = pbx ]; then
  (sleep 2; starte) &
else
  (starte) &
  sleep 5
fi
[ -n "$PBX" ] && $PBX
wait
