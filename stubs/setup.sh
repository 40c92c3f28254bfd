#!/usr/bin/env bash
# Local setup for the SEFAZ stand-in (stubs/sefaz) and the tests. Idempotent.
# - installs the Debian packages the run needs when missing;
# - makes a test CA and one server certificate naming every https host of the sources and
#   settings (plus localhost), maps those hosts to 127.0.0.1 and trusts the CA for Mono;
# - puts the test A1 certificate (fixed serial, see SERIE below and 001_nfcec/nfce.reg) with its
#   private key into X509Store("MY", CurrentUser).
# Keys and certificates are made here, in stubs/.work, never committed.
set -e
cd "$(dirname "$0")/.."
W=stubs/.work
SERIE=5EFA20261213
mkdir -p $W

falta=""
command -v mono >/dev/null || falta="$falta mono-complete"
command -v xvfb-run >/dev/null || falta="$falta xvfb"
command -v xauth >/dev/null || falta="$falta xauth"
command -v openssl >/dev/null || falta="$falta openssl"
command -v gcc >/dev/null || falta="$falta gcc"
if [ -n "$falta" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $falta >/dev/null
fi

# hosts named in the sources and settings
grep -rhoE --include=*.cs --include=*.reg 'https://[A-Za-z0-9.-]+' 001_nfcec 002_spedapi 003_X509 | sed 's#https://##' | sort -u > $W/hosts.new
echo localhost >> $W/hosts.new

# the CA's name is unique per checkout: cert-sync files a CA under the hash of its name, so two
# checkouts with the same name would drop each other's CA
if [ ! -f $W/ca.key ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -keyout $W/ca.key -out $W/ca.crt -days 3650 \
        -subj "/CN=AC Teste Local $(date +%s%N)" -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    rm -f $W/hosts
fi

if ! cmp -s $W/hosts.new $W/hosts || [ ! -f $W/server.pfx ]; then
    san=$(sed 's/^/DNS:/' $W/hosts.new | paste -sd, -)
    openssl req -newkey rsa:2048 -nodes -keyout $W/server.key -out $W/server.csr -subj "/CN=localhost" 2>/dev/null
    printf "subjectAltName=%s\nextendedKeyUsage=serverAuth\n" "$san" > $W/server.ext
    openssl x509 -req -in $W/server.csr -CA $W/ca.crt -CAkey $W/ca.key -set_serial 0x$RANDOM$RANDOM \
        -days 825 -extfile $W/server.ext -out $W/server.crt 2>/dev/null
    openssl pkcs12 -export -legacy -in $W/server.crt -inkey $W/server.key -certfile $W/ca.crt \
        -passout pass:sefaz -out $W/server.pfx
    mv $W/hosts.new $W/hosts
fi
rm -f $W/hosts.new

for h in $(cat $W/hosts); do
    grep -qE "^127\.0\.0\.1[[:space:]]+$h\$" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done

cert-sync --quiet --user $W/ca.crt >/dev/null

# test A1 certificate: RSA 2048, digitalSignature, fixed serial, CN with a CNPJ
# Mono hands a stored key to btls with each part padded to its full length: a part shorter than
# that becomes a non-minimal DER integer that btls refuses, and the certificate then has no
# private key. So keys are drawn until every part has its full length.
chave_inteira() {
    openssl rsa -in $W/a1.key -noout -text | awk '/^[A-Za-z]/ { t[n] = h; n = $1; h = ""; next }
        { gsub(/[ :]/, ""); h = h $0 } END { t[n] = h; for (k in t) { v = t[k]; sub(/^00/, "", v)
        if (k ~ /^(prime1|prime2|exponent1|exponent2|coefficient):$/ && length(v) != 256 ||
            k == "privateExponent:" && length(v) != 512) exit 1 } }'
}
if [ ! -f $W/a1.pfx ] || ! chave_inteira; then
    until [ -f $W/a1.key ] && chave_inteira; do openssl genrsa -out $W/a1.key 2048 2>/dev/null; done
    openssl req -new -key $W/a1.key -out $W/a1.csr \
        -subj "/C=BR/O=ICP-Brasil/CN=EMPRESA TESTE LTDA:11222333000181" 2>/dev/null
    printf "keyUsage=critical,digitalSignature,nonRepudiation,keyEncipherment\nextendedKeyUsage=clientAuth,emailProtection\n" > $W/a1.ext
    openssl x509 -req -in $W/a1.csr -CA $W/ca.key -CAkey $W/ca.key -CA $W/ca.crt -set_serial 0x$SERIE \
        -days 730 -extfile $W/a1.ext -out $W/a1.crt 2>/dev/null
    openssl pkcs12 -export -legacy -in $W/a1.crt -inkey $W/a1.key -passout pass:teste -out $W/a1.pfx
fi
LOJA=$HOME/.config/.mono/certs
# the store must hold this checkout's certificate: certmgr names each by the SHA-256 of its
# tbsCertificate, and lists the serial with its bytes reversed
openssl asn1parse -in $W/a1.crt -strparse 4 -noout -out $W/a1.tbs >/dev/null
if ! certmgr -list -c My 2>/dev/null | grep -qi "Unique Hash: *$(sha256sum $W/a1.tbs | cut -c1-64)"; then
    for h in $(certmgr -list -c My 2>/dev/null | awk -v s=$(echo $SERIE | fold -w2 | tac | tr -d '\n') \
        '/Serial Number:/ { m = toupper($3) == s } /Unique Hash:/ && m { print $3 }'); do
        certmgr -del -c My $h >/dev/null
    done
    certmgr -add -c -p teste My $W/a1.pfx >/dev/null
fi
[ -e $LOJA/MY ] || ln -s My $LOJA/MY
echo "setup ok: serie $SERIE"
