#!/usr/bin/env bash
# Stand-in setting for xframe's fixed backend hosts: points backend.example, app-backend.example and
# www.app-backend.example at 127.0.0.1 (/etc/hosts), makes a local CA and a server certificate for those
# names once (in $GALRAVEL_CERTS, default /var/tmp/galravel-certs, outside the repository) and makes the
# system (and so .NET) trust the CA. Run as root; safe to run again. Then start the backend stand-in with
# --xframe-https so it serves them on 127.0.0.1:443.
set -euo pipefail
names="backend.example app-backend.example www.app-backend.example"
dir="${GALRAVEL_CERTS:-/var/tmp/galravel-certs}"

for n in $names; do
	awk -v n="$n" '$1 == "127.0.0.1" { for (i = 2; i <= NF; i++) if ($i == n) f = 1 } END { exit !f }' /etc/hosts \
		|| echo "127.0.0.1 $n" >> /etc/hosts
done

mkdir -p "$dir"
chmod 700 "$dir"
if [ ! -s "$dir/server.crt" ] || [ ! -s "$dir/server.key" ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=GalraVel local CA" \
		-addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
		-keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
	openssl req -newkey rsa:2048 -nodes -subj "/CN=backend.example" -keyout "$dir/server.key" -out "$dir/server.csr" 2>/dev/null
	printf 'subjectAltName=%s\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' \
		"$(echo $names | sed 's/\([^ ]*\)/DNS:\1/g; s/ /,/g')" > "$dir/server.ext"
	openssl x509 -req -in "$dir/server.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial -days 825 -sha256 \
		-extfile "$dir/server.ext" -out "$dir/server.crt" 2>/dev/null
fi

cp "$dir/ca.crt" /usr/local/share/ca-certificates/galravel-local-ca.crt
update-ca-certificates > /dev/null
echo "hosts and certificate ready: $dir/server.crt, $dir/server.key"
