#!/usr/bin/env bash
# Lets Mono serve and trust https on 127.0.0.1:PORT (default 8443), the team-server stand-in's work-item endpoint:
# a self-signed certificate for 127.0.0.1, its files where Mono's HttpListener looks for a port's certificate
# (~/.config/.mono/httplistener/PORT.cer and PORT.pvk), and the certificate in the user's Trust store of Mono.
set -euo pipefail
port="${1:-8443}"
dir="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/httplistener"
mkdir -p "$dir"
if [ ! -f "$dir/$port.cer" ] || [ ! -f "$dir/$port.pvk" ]; then
  tmp="$(mktemp -d)"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout "$tmp/key.pem" -out "$tmp/cert.pem" 2>/dev/null
  openssl x509 -in "$tmp/cert.pem" -outform DER -out "$dir/$port.cer"
  openssl rsa -in "$tmp/key.pem" -outform PVK -pvk-none -out "$dir/$port.pvk" 2>/dev/null
  rm -rf "$tmp"
fi
openssl x509 -inform DER -in "$dir/$port.cer" -out "$dir/$port.pem"
cert-sync --user "$dir/$port.pem"
