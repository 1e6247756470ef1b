#!/bin/bash
# Starts the local IMAPS server that the IMAP downloader reads: Debian's dovecot (dovecot-imapd) on
# 127.0.0.1 at App.config's ImapPort default, with App.config's ImapUsername/ImapPassword defaults as
# its one user and a self-signed certificate for localhost that Mono trusts. Running it again does
# no harm. A mail is put into the mailbox as an .eml file in $DIR/mail/photobooth/Maildir/new/.
set -e
DIR=${PHOTOBOOTH_IMAP_DIR:-/tmp/photobooth-imap}
MAILDIR=$DIR/mail/photobooth/Maildir
mkdir -p "$DIR/run" "$MAILDIR/new" "$MAILDIR/cur" "$MAILDIR/tmp"
chmod 755 "$DIR"
chown -R dovecot:dovecot "$DIR/mail"
if [ ! -f "$DIR/cert.pem" ]; then
  # Mono's store names a certificate by its subject, so each one gets a subject of its own.
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost/O=Photo booth $(date +%s%N)" \
    -addext subjectAltName=DNS:localhost -keyout "$DIR/key.pem" -out "$DIR/cert.pem" 2>/dev/null
  cert-sync --user "$DIR/cert.pem" >/dev/null
fi
echo 'photobooth:{PLAIN}photobooth' > "$DIR/users"
cat > "$DIR/dovecot.conf" <<EOF
protocols = imap
listen = 127.0.0.1
base_dir = $DIR/run
log_path = $DIR/dovecot.log
ssl = required
ssl_cert = <$DIR/cert.pem
ssl_key = <$DIR/key.pem
default_login_user = dovenull
default_internal_user = dovecot
first_valid_uid = 1
auth_mechanisms = plain
passdb {
  driver = passwd-file
  args = $DIR/users
}
userdb {
  driver = static
  args = uid=dovecot gid=dovecot home=$DIR/mail/%u
}
mail_location = maildir:~/Maildir
service imap-login {
  inet_listener imap {
    port = 0
  }
  inet_listener imaps {
    port = 10993
  }
}
EOF
if ! { [ -f "$DIR/run/master.pid" ] && kill -0 "$(cat "$DIR/run/master.pid")" 2>/dev/null; }; then
  dovecot -c "$DIR/dovecot.conf"
fi
