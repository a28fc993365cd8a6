#!/usr/bin/env python3
"""Stand-in for a remote device (hardware that this machine lacks). It connects to the
program's device port on this machine, registers the virtual IP given on its command line and
sends every message it receives straight back, channel byte included.
Use: python3 stubs/device.py VIRTUAL_IP [DEVICE_PORT]   (the port defaults to 11000)"""
import socket
import sys

virtual_ip = sys.argv[1].encode("ascii")
port = int(sys.argv[2]) if len(sys.argv) > 2 else 11000
device = socket.create_connection(("127.0.0.1", port))
device.sendall(bytes([len(virtual_ip)]) + virtual_ip)
print("registering", sys.argv[1], flush=True)
while True:
    message = device.recv(1460)
    if not message:
        break
    print("channel", message[0], "data", message[1:], flush=True)
    device.sendall(message)
print("connection closed by the program", flush=True)
