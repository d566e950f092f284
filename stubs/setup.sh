#!/usr/bin/env bash
# Sets this machine up for the stand-in (stubs/NasStub), as root: the hosts entries that point the
# fixed service names at 127.0.0.1, a test CA made here and trusted by the system store (and so by
# Mono), and the stand-in's https certificate from that CA at /etc/nasstub/stub.pfx. Safe to run again.
set -euo pipefail
names="nasapi.example orbweb.me wow.orbweb.me update.example"
grep -q "update.example" /etc/hosts || printf "\n127.0.0.1 %s\n" "$names" >> /etc/hosts

dir=/etc/nasstub
mkdir -p "$dir"
if [ ! -f "$dir/stub.pfx" ] || ! grep -q "update.example" "$dir/ext.cnf"; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=NasStub Test CA" \
        -keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=nasapi.example" \
        -keyout "$dir/stub.key" -out "$dir/stub.csr" 2>/dev/null
    printf 'subjectAltName=DNS:nasapi.example,DNS:orbweb.me,DNS:wow.orbweb.me,DNS:update.example,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n' > "$dir/ext.cnf"
    openssl x509 -req -in "$dir/stub.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial \
        -days 3650 -extfile "$dir/ext.cnf" -out "$dir/stub.crt" 2>/dev/null
    openssl pkcs12 -export -in "$dir/stub.crt" -inkey "$dir/stub.key" -out "$dir/stub.pfx" -passout pass: 
fi
cp "$dir/ca.crt" /usr/local/share/ca-certificates/nasstub-ca.crt
update-ca-certificates >/dev/null
# Mono keeps its own copy of the trusted roots.
if command -v cert-sync >/dev/null; then cert-sync --quiet /etc/ssl/certs/ca-certificates.crt; fi
