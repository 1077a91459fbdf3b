#!/usr/bin/env bash
# Lets Mono serve and trust https on 127.0.0.1:PORT (default 8443), the team-server stand-in's work-item endpoint:
# a self-signed certificate for 127.0.0.1, its files where Mono's HttpListener looks for a port's certificate
# (~/.config/.mono/httplistener/PORT.cer and PORT.pvk), and the certificate in the user's Trust store of Mono.
set -euo pipefail
port="${1:-8443}"
dir="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/httplistener"
mkdir -p "$dir"
# Mono hands the key to its TLS library with each part padded to its full length, which that library refuses as a
# key when a part is shorter (a leading zero byte, about one key in forty): the handshake fails. Such a key is made again.
full() {
  openssl rsa -inform PVK -pvk-none -in "$dir/$port.pvk" -text -noout 2>/dev/null | awk '/^[a-zA-Z]/ { name = $1; next }
    { gsub(/[ :]/, ""); hex[name] = hex[name] $0 }
    END { for (k in hex) { h = hex[k]; sub(/^(00)+/, "", h); bytes[k] = int((length(h) + 1) / 2) }
      exit !(bytes["privateExponent:"] == 256 && bytes["prime1:"] == 128 && bytes["prime2:"] == 128 && bytes["exponent1:"] == 128 && bytes["exponent2:"] == 128 && bytes["coefficient:"] == 128) }'
}
while [ ! -f "$dir/$port.cer" ] || [ ! -f "$dir/$port.pvk" ] || ! full; do
  tmp="$(mktemp -d)"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout "$tmp/key.pem" -out "$tmp/cert.pem" 2>/dev/null
  openssl x509 -in "$tmp/cert.pem" -outform DER -out "$dir/$port.cer"
  openssl rsa -in "$tmp/key.pem" -outform PVK -pvk-none -out "$dir/$port.pvk" 2>/dev/null
  rm -rf "$tmp"
done
openssl x509 -inform DER -in "$dir/$port.cer" -out "$dir/$port.pem"
cert-sync --user "$dir/$port.pem"
