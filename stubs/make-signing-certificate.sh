#!/bin/sh
# Stand-in for the code-signing certificate on the S: share: writes a self-signed RSA test
# certificate under the name and with the password that HexToDFUHelper's Program.cs reads, into
# the current directory. Legacy PBE-SHA1-3DES and a sha1 MAC, so that Mono can read it.
set -e
dir=$(mktemp -d)
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Test Code Signing" -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
openssl pkcs12 -export -inkey "$dir/key.pem" -in "$dir/cert.pem" -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 \
    -passout pass:PFX_PASSWORD_PLACEHOLDER -out 'S:\R&D\Software development\2010 Code Signing.pfx'
rm -r "$dir"
