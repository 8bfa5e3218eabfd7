#!/bin/sh
# Stand-in for an installed Outlook: writes into Mono's registry what Outlook's installation leaves
# there. Usage: outlook-install.sh [x64|x86] [profile]  (defaults: x64 Outlook)
# HKLM lives under $MONO_REGISTRY_PATH (default /etc/mono/registry), HKCU under ~/.mono/registry.
set -e
bitness=${1:-x64}
profile=${2:-Outlook}
office="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/office/16.0/outlook"
mkdir -p "$office/installroot"
printf '<values>\n<value name="Bitness"\ntype="string">%s</value>\n</values>\n' "$bitness" > "$office/values.xml"
printf '<values>\n<value name="Path"\ntype="string">C:\\Program Files\\Microsoft Office\\root\\Office16\\</value>\n</values>\n' > "$office/installroot/values.xml"
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/office/16.0/outlook/profiles/$(echo "$profile" | tr 'A-Z' 'a-z')"
