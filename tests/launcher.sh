#!/bin/bash
# Builds TorviVik.exe and runs its three jobs under Mono in an app folder laid out from stubs/.
# Run under X (xvfb-run), since the third job shows a window.
cd "$(dirname "$0")/.." && dotnet build -nologo -v q -o bin/test >/dev/null || exit 1
app=$(mktemp -d) pass=0 fail=0
cp -r bin/test/TorviVik.exe stubs/. "$app" && cd "$app" || exit 1
# Mono looks the relative PowerShell path up as one name with backslashes, then starts it by its folders.
ln -s WindowsPowerShell/v1.0/powershell.exe 'WindowsPowerShell\v1.0\powershell.exe'
export MONO_IOMAP=all
check() {
    if [ "$2" = "$3" ]; then pass=$((pass + 1)); else fail=$((fail + 1)); printf 'FAIL %s:\n%s\n' "$1" "$2"; fi
}
# The stand-in inherits the pipe, so $(...) also waits for its report.
run() { out=$(timeout 60 mono TorviVik.exe "$@"; echo "salida $?" > salida); cat salida; echo "$out"; }
fin="carpeta: $app
PATH: $app/bin"
check "abrir el transcriptor" "$(run "entrevista 1.wav" 'C:\grabaciones\' 'dijo "hola"' notas.mp3)" "salida 0
pythonw.exe
[$app/transcriptor_gui.py]
[entrevista 1.wav]
[C:\grabaciones\]
[dijo \"hola\"]
[notas.mp3]
$fin"
rm -r venv/Lib/site-packages/torch
check "ejecutar la instalacion" "$(run)" "salida 0
powershell.exe
$(printf '[%s]\n' -NoProfile -ExecutionPolicy Bypass -STA -WindowStyle Hidden -File "$app/instalador.ps1" -DesdeExe)
$fin"
rm -r venv 'WindowsPowerShell\v1.0\powershell.exe'
timeout 60 mono TorviVik.exe & pid=$!
timeout 60 xdotool search --sync --name '^TorviVik$' windowfocus --sync key Return
wait $pid
check "avisar del fallo" "salida $?" "salida 1"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
