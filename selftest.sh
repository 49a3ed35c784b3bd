#!/usr/bin/env bash
# Builds, makes the WebP inputs that Tests.Run expects, runs the self-test under Xvfb and prints
# tests/result.txt; exits non-zero unless the self-test passed.
set -eu
cd "$(dirname "$0")"
dotnet build RenveVex.csproj -c Release -nologo -v q
out=bin/Release/net48
mkdir -p "$out/tests/webp"
# Animated: 0.6 s red, then 0.6 s blue, 1.2 s in all. Still: half-transparent red.
ffmpeg -v error -y -f lavfi -i "color=red:s=160x90:r=10:d=0.6" -f lavfi -i "color=blue:s=160x90:r=10:d=0.6" -filter_complex "[0][1]concat" -c:v libwebp_anim -loop 0 "$out/tests/webp/움직임.webp"
ffmpeg -v error -y -f lavfi -i "color=c=red@0.5:s=160x90,format=yuva420p" -frames:v 1 -c:v libwebp "$out/tests/webp/투명 사진.webp"
rm -f "$out/tests/result.txt"
status=0; xvfb-run -a mono "$out/RenveVex.exe" --test || status=$?
cat "$out/tests/result.txt"; echo
exit $status
