#!/usr/bin/env python3
"""Stand-in for the forum's mail server: takes each message over SMTP on 127.0.0.1
and saves it as a file in a folder, so that a run can read what was sent.
Usage: smtp_server.py PORT FOLDER"""
import asyncore, os, sys, time, warnings
warnings.simplefilter("ignore", DeprecationWarning)
import smtpd


class Server(smtpd.SMTPServer):
    def process_message(self, peer, mailfrom, rcpttos, data, **kwargs):
        name = os.path.join(folder, "%.6f.eml" % time.time())
        with open(name + ".part", "wb") as f:
            f.write(data)
        os.rename(name + ".part", name)


port, folder = int(sys.argv[1]), sys.argv[2]
os.makedirs(folder, exist_ok=True)
Server(("127.0.0.1", port), None, decode_data=False)
asyncore.loop()
