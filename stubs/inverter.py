#!/usr/bin/env python3
"""Stand-in for the inverters on the serial line (a device, not rebuilt): it opens a
pseudo-terminal, links its slave at the path given first, and answers as the inverters whose
slave IDs follow, in the Modbus RTU frame shapes the settings tool builds:
  read  (0x03) of register 0xCF16 (1 register) or 0xCF20 (2 registers): id, 03, byte count, data, CRC
  write (0x64) of 0xCF16 (id, 64, CF, 16, value hi, value lo, CRC) or of 0xCF20
        (id, 64, CF, 20, 00, 02, 04, four data bytes, CRC): the first six bytes echoed, with CRC.
Each unit keeps what is written and answers reads from it; it starts at 0xCF16 = 100 (%) and
0xCF20/0xCF21 = 24272/113 (Statismo 2.4 %). A frame for another ID or with a bad CRC gets no
answer. With --bad-crc every answer carries a wrong CRC.
Usage: inverter.py LINK_PATH [--bad-crc] SLAVE_ID [SLAVE_ID ...]"""
import os
import pty
import select
import sys
import tty


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return bytes([crc & 0xFF, crc >> 8])


def answer(frame, units):
    if len(frame) < 8 or frame[0] not in units or crc16(frame[:-2]) != frame[-2:]:
        return None
    registers = units[frame[0]]
    address = frame[2] << 8 | frame[3]
    if frame[1] == 0x03 and len(frame) == 8:
        count = frame[4] << 8 | frame[5]
        data = b''.join((registers.get(address + i, 0)).to_bytes(2, 'big') for i in range(count))
        return bytes([frame[0], 0x03, len(data)]) + data
    if frame[1] == 0x64 and len(frame) == 8:
        registers[address] = frame[4] << 8 | frame[5]
        return frame[:6]
    if frame[1] == 0x64 and len(frame) == 9 + frame[6]:
        for i in range(frame[4] << 8 | frame[5]):
            registers[address + i] = frame[7 + 2 * i] << 8 | frame[8 + 2 * i]
        return frame[:6]
    return None


def main(argv):
    link, bad_crc = argv[0], '--bad-crc' in argv
    units = {int(a): {0xCF16: 100, 0xCF20: 24272, 0xCF21: 113} for a in argv[1:] if a != '--bad-crc'}
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print('listening on', link, flush=True)
    frame = b''
    while True:
        # A frame is what arrives before the line is quiet for 50 ms.
        ready = select.select([master], [], [], 0.05 if frame else None)[0]
        if ready:
            frame += os.read(master, 256)
            continue
        reply = answer(frame, units)
        frame = b''
        if reply is not None:
            crc = crc16(reply)
            os.write(master, reply + (bytes([crc[0] ^ 0xFF, crc[1]]) if bad_crc else crc))


if __name__ == '__main__':
    main(sys.argv[1:])
