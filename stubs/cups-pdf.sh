#!/bin/bash
# STAND-IN for a printer: Debian's CUPS with the cups-pdf printer "PDF" as the default printer.
# Printing to it writes a PDF file (see Out in /etc/cups/cups-pdf.conf; for root: ~/PDF).
set -e
pgrep -x cupsd > /dev/null || cupsd
for i in $(seq 50); do lpstat -r > /dev/null 2>&1 && break; sleep 0.2; done
lpstat -p PDF > /dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
