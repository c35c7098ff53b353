#!/usr/bin/env bash
# Starts the local servers the EDICore tests use, on 127.0.0.1 only: vsftpd (FTP) and sshd (SFTP),
# with one local user. Installs them from Debian when missing. Safe to run twice: a server whose
# port already answers is left running. Settings: tests/servers.conf.
set -euo pipefail
cd "$(dirname "$0")"
source ./servers.conf
state=/var/lib/edi-test-servers
up() { (exec 3<>"/dev/tcp/$EDI_HOST/$1") 2>/dev/null; }

need=()
[ -x /usr/sbin/vsftpd ] || need+=(vsftpd)
[ -x /usr/sbin/sshd ] || need+=(openssh-server)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

id "$EDI_USER" >/dev/null 2>&1 || useradd -m -d "$EDI_HOME" -s /bin/bash "$EDI_USER"
echo "$EDI_USER:$EDI_PASSWORD" | chpasswd
for d in envio retorno; do mkdir -p "$EDI_HOME/$d"; chown "$EDI_USER:" "$EDI_HOME/$d"; done
mkdir -p "$state" /var/run/vsftpd/empty /run/sshd

if ! up "$EDI_FTP_PORT"; then
  cat > "$state/vsftpd.conf" <<CONF
listen=YES
listen_ipv6=NO
listen_address=$EDI_HOST
listen_port=$EDI_FTP_PORT
background=YES
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
pasv_enable=YES
pasv_address=$EDI_HOST
pasv_min_port=$EDI_FTP_PASV_MIN
pasv_max_port=$EDI_FTP_PASV_MAX
userlist_enable=YES
userlist_deny=NO
userlist_file=$state/vsftpd.users
pam_service_name=vsftpd
secure_chroot_dir=/var/run/vsftpd/empty
seccomp_sandbox=NO
CONF
  echo "$EDI_USER" > "$state/vsftpd.users"
  /usr/sbin/vsftpd "$state/vsftpd.conf"
fi

if ! up "$EDI_SFTP_PORT"; then
  [ -f "$state/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$state/ssh_host_ed25519_key"
  cat > "$state/sshd_config" <<CONF
ListenAddress $EDI_HOST
Port $EDI_SFTP_PORT
HostKey $state/ssh_host_ed25519_key
PidFile $state/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
PermitRootLogin no
AllowUsers $EDI_USER
Subsystem sftp internal-sftp
CONF
  /usr/sbin/sshd -f "$state/sshd_config"
fi

for p in "$EDI_FTP_PORT" "$EDI_SFTP_PORT"; do
  for _ in $(seq 50); do up "$p" && break; sleep 0.1; done
  up "$p" || { echo "servers.sh: nothing listens on $EDI_HOST:$p" >&2; exit 1; }
done
