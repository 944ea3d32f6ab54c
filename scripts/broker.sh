#!/usr/bin/env bash
# Installs and starts the message broker (Debian's rabbitmq-server) for the game server stand-in
# and the client: plain AMQP on 5672 and TLS on 5671 for "localhost", with a certificate from a CA
# made here and trusted by this machine. Safe to run twice: a running broker is left as it is
# unless its configuration had to be written. Client processes run with
# OPENSSL_CONF=scripts/openssl-client.cnf (RabbitMQ.Client 5.1.2 offers TLS 1.0 only).
set -euo pipefail
export PATH="$PATH:/usr/sbin:/sbin"
export DEBIAN_FRONTEND=noninteractive

TLS_DIR=/var/lib/rabbitmq-tls
CONF=/etc/rabbitmq/rabbitmq.conf

if ! command -v rabbitmq-server >/dev/null; then
	apt-get install -y rabbitmq-server || { apt-get update && apt-get install -y rabbitmq-server; }
fi

# CA and server certificate, made once.
mkdir -p "$TLS_DIR"
if [ ! -s "$TLS_DIR/server.pem" ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Game client test CA" \
		-keyout "$TLS_DIR/ca.key" -out "$TLS_DIR/ca.pem" 2>/dev/null
	openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" \
		-keyout "$TLS_DIR/server.key" -out "$TLS_DIR/server.csr" 2>/dev/null
	printf 'subjectAltName = DNS:localhost, IP:127.0.0.1\nbasicConstraints = CA:FALSE\nkeyUsage = digitalSignature, keyEncipherment\nextendedKeyUsage = serverAuth\n' > "$TLS_DIR/server.ext"
	openssl x509 -req -days 3650 -in "$TLS_DIR/server.csr" -CA "$TLS_DIR/ca.pem" -CAkey "$TLS_DIR/ca.key" \
		-CAcreateserial -extfile "$TLS_DIR/server.ext" -out "$TLS_DIR/server.pem" 2>/dev/null
fi
chmod 600 "$TLS_DIR/ca.key"
chgrp rabbitmq "$TLS_DIR/server.key" && chmod 640 "$TLS_DIR/server.key"
chmod 755 "$TLS_DIR"

# The machine trusts the CA.
if ! cmp -s "$TLS_DIR/ca.pem" /usr/local/share/ca-certificates/rabbitmq-local-ca.crt; then
	cp "$TLS_DIR/ca.pem" /usr/local/share/ca-certificates/rabbitmq-local-ca.crt
	update-ca-certificates >/dev/null 2>&1
fi

NEW_CONF="listeners.tcp.default = 5672
listeners.ssl.default = 5671
ssl_options.cacertfile = $TLS_DIR/ca.pem
ssl_options.certfile = $TLS_DIR/server.pem
ssl_options.keyfile = $TLS_DIR/server.key
ssl_options.verify = verify_none
ssl_options.fail_if_no_peer_cert = false"
CHANGED=0
if [ "$(cat "$CONF" 2>/dev/null)" != "$NEW_CONF" ]; then
	printf '%s\n' "$NEW_CONF" > "$CONF"
	chgrp rabbitmq "$CONF" && chmod 644 "$CONF"
	CHANGED=1
fi

if rabbitmqctl -q status >/dev/null 2>&1; then
	[ "$CHANGED" = 0 ] && { echo "broker already running"; exit 0; }
	echo "configuration changed: restarting the broker"
	rabbitmqctl -q shutdown >/dev/null 2>&1 || true
fi
rabbitmq-server -detached
rabbitmqctl wait --timeout 120 "/var/lib/rabbitmq/mnesia/rabbit@$(hostname -s).pid"
echo "broker running: amqp 5672, amqps 5671 (localhost)"
