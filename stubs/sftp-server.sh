#!/usr/bin/env bash
# The SFTP server for profile pictures: Debian's openssh-server on 127.0.0.1 port 22, installed when
# missing, with a local user and a writable /Optimize_Prod. Run as root; safe to run again.
set -euo pipefail
user=${OPTIMIZE_SFTP_USER:-optimize}
password=${OPTIMIZE_SFTP_PASSWORD:-Optimize-sftp-2026}
if [ ! -x /usr/sbin/sshd ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server >/dev/null
fi
id "$user" >/dev/null 2>&1 || useradd --create-home --shell /bin/bash "$user"
echo "$user:$password" | chpasswd
mkdir -p /Optimize_Prod /run/sshd
chown "$user" /Optimize_Prod
chmod 755 /Optimize_Prod
ssh-keygen -A >/dev/null
cat > /etc/ssh/sshd_config.d/optimize.conf <<CONF
ListenAddress 127.0.0.1
PasswordAuthentication yes
Match User $user
    ForceCommand internal-sftp
CONF
if ! pgrep -x sshd >/dev/null; then
    /usr/sbin/sshd
fi
