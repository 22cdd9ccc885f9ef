#!/usr/bin/env bash
# Local services for runs and tests, on loopback only: PostgreSQL with the schema and the local
# account, the SQL Server stand-in (127.0.0.1:1433), dovecot IMAP/POP3 (10143/10110, TLS 10993/10995)
# and the aiosmtpd SMTP server (10025, TLS 10465) for user jan / tajne, with a self-signed
# certificate trusted by Debian and Mono.
#   stubs/services.sh start   (re)starts everything, keeping the database and the mailbox
#   stubs/services.sh reset   the same with the schema, the local account and the mailbox made afresh
#   stubs/services.sh stop
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
dovecot_base=/run/poczta-dovecot
fresh=0

# The services own fixed ports, so stop stops them whichever checkout started them.
stop() {
    pkill -f 'stubs/smtp_server.py' || true
    pkill -f 'SqlServerStandIn.dll' || true
    [ -f "$dovecot_base/master.pid" ] && kill "$(cat "$dovecot_base/master.pid")" 2>/dev/null || true
    sleep 1
}

wait_port() {
    for _ in $(seq 1 60); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.5; done
    echo "port $1 did not open" >&2; return 1
}

certificate() {
    if [ ! -f "$run/cert.pem" ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
            -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -keyout "$run/key.pem" -out "$run/cert.pem" 2>/dev/null
    fi
    chgrp vmail "$run/key.pem"; chmod 640 "$run/key.pem"
    if ! cmp -s "$run/cert.pem" /usr/local/share/ca-certificates/poczta-local.crt; then
        cp "$run/cert.pem" /usr/local/share/ca-certificates/poczta-local.crt
        update-ca-certificates >/dev/null 2>&1
        cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
    fi
}

postgres() {
    local ver; ver=$(ls /etc/postgresql | sort -n | tail -1)
    pg_ctlcluster "$ver" main start >/dev/null 2>&1 || true
    wait_port 5432
    su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'poczta'\"" | grep -q 1 \
        || su postgres -c "psql -qc \"CREATE ROLE poczta LOGIN PASSWORD 'poczta'\""
    su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname = 'poczta'\"" | grep -q 1 \
        || su postgres -c "createdb -O poczta poczta"
    export PGPASSWORD=poczta PGOPTIONS='-c client_min_messages=warning'
    [ "$fresh" = 1 ] || [ -z "$(psql -qtAh localhost -U poczta poczta -c "SELECT to_regclass('zd_wersja')")" ] || return 0
    psql -qh localhost -U poczta poczta -v ON_ERROR_STOP=1 -f "$root/sql/schema.sql" >/dev/null
    # The local account (company 1, program 1, company account) and its default signature.
    psql -qh localhost -U poczta poczta -v ON_ERROR_STOP=1 >/dev/null <<'SQL'
SELECT zd_sp_zapisz_konfiguracje_konta(nazwakonta => 'Konto lokalne', adresemail => 'jan@localhost', login => 'jan',
    haslo => (SELECT haslozakodowane FROM zd_sp_zakodujhaslo('tajne')), smtpport => 10025, smtp => 'localhost', sslsmtp => 'brak',
    pop3port => 10143, pop3 => 'localhost', sslpop3 => 'brak', typautpop3 => 'auto', typautsmtp => 'auto', imap => true,
    idfirmy => 1, iduzytkownika => NULL, idprogramu => 1, kasujemaile => false, kontoindywidualne => false, interwal => 5,
    odbierz => false, nr_skrzynki => 2, potwierdzenieodbioru => false);
SELECT zd_sp_zapisz_podpis_konta(idfirmy => 1, iduzytkownika => NULL, id => NULL, idkonfiguracji => 1, idprogramu => 1,
    podpis => E'<html><head><style type="text/css">p.podpis { color: #1f497d; }</style></head><body>\n<p class="podpis">Jan Kowalski<br>Dział handlowy</p>\n</body></html>',
    nazwa => 'Domyślny', podpisdomyslny => true);
SQL
}

sqlserver() {
    dotnet build -c Release "$root/stubs/SqlServer/SqlServer.csproj" -o "$run/sqlserver" >/dev/null
    nohup dotnet "$run/sqlserver/SqlServerStandIn.dll" < /dev/null > "$run/sqlserver.log" 2>&1 &
    wait_port 1433
}

mail() {
    [ "$fresh" = 1 ] && rm -rf "$run/mail"
    mkdir -p "$run/mail/jan/Maildir"/{cur,new,tmp}; chown -R vmail:vmail "$run/mail"
    printf 'jan:{PLAIN}tajne::::::\n' > "$run/users"
    cat > "$run/dovecot.conf" <<CONF
base_dir = $dovecot_base
state_dir = $run/dovecot-state
log_path = $run/dovecot.log
listen = 127.0.0.1
protocols = imap pop3
ssl = yes
ssl_cert = <$run/cert.pem
ssl_key = <$run/key.pem
ssl_dh = </usr/share/dovecot/dh.pem
disable_plaintext_auth = no
auth_mechanisms = plain login
first_valid_uid = $(id -u vmail)
mail_location = maildir:~/Maildir
pop3_uidl_format = %08Xu%08Xv
passdb {
  driver = passwd-file
  args = scheme=PLAIN $run/users
}
userdb {
  driver = static
  args = uid=vmail gid=vmail home=$run/mail/%u
}
service imap-login {
  inet_listener imap {
    port = 10143
  }
  inet_listener imaps {
    port = 10993
    ssl = yes
  }
}
service pop3-login {
  inet_listener pop3 {
    port = 10110
  }
  inet_listener pop3s {
    port = 10995
    ssl = yes
  }
}
CONF
    mkdir -p "$run/dovecot-state"
    dovecot -c "$run/dovecot.conf" < /dev/null > "$run/dovecot.out" 2>&1
    wait_port 10143; wait_port 10110; wait_port 10993; wait_port 10995
    nohup runuser -u vmail -- /usr/bin/python3 "$root/stubs/smtp_server.py" "$run/mail/jan/Maildir" "$run/cert.pem" "$run/key.pem" jan tajne \
        < /dev/null > "$run/smtp.log" 2>&1 &
    wait_port 10025; wait_port 10465
}

case "${1:-start}" in
    start|reset) [ "$1" = reset ] && fresh=1; mkdir -p "$run"; stop; id vmail >/dev/null 2>&1 || useradd -r -M -s /usr/sbin/nologin vmail; certificate; postgres; sqlserver; mail; echo "services started" ;;
    stop) stop; echo "services stopped" ;;
    *) echo "usage: $0 start|reset|stop" >&2; exit 2 ;;
esac
