#!/usr/bin/env bash
# Makes the certificate of the sign-in stand-in (stubs/SignIn) and tells this machine to trust it: the system's CA
# store (update-ca-certificates) and Mono's (cert-sync, which Microsoft.Identity.Client under Mono validates against).
# Run as root; the certificate is made once (certs/localhost.crt and .key beside this script) and kept.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$here/certs"
if [ ! -s "$here/certs/localhost.crt" ] || [ ! -s "$here/certs/localhost.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -sha256 \
    -subj "/CN=localhost/O=Veldabex sign-in stand-in" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
    -addext "extendedKeyUsage=serverAuth" \
    -keyout "$here/certs/localhost.key" -out "$here/certs/localhost.crt" 2>/dev/null
fi
install -m 644 "$here/certs/localhost.crt" /usr/local/share/ca-certificates/veldabex-signin-standin.crt
update-ca-certificates >/dev/null
# Mono's store (update-ca-certificates runs this too where the mono hook is installed)
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
