// Stand-in for the relay (REF601 / REJ601 / REM601) on its serial line. A Modbus RTU slave, or with -iec103 an
// IEC 60870-5-103 slave, on one end of a socat pseudo-terminal pair; the package opens the other end (the IED
// property Communication_Port names it). It serves the values of a register map file (relay.map shows the format)
// and keeps what is written for as long as it runs.
//
//   socat -d -d pty,raw,echo=0,link=/tmp/x/relay pty,raw,echo=0,link=/tmp/x/ied &
//   LD_PRELOAD=stubs/serial-shim/libserialshim.so mono RelaySimulator.exe /tmp/x/relay relay.map [-address 1] [-iec103] [-badcrc]
//
// -address: the station address it answers to (default 1; requests to another address get no answer).
// -badcrc: every Modbus reply goes out with a wrong CRC.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;

namespace RelaySimulator
{
    /// <summary>
    /// Serves one serial line as a Modbus RTU slave or, with -iec103, an IEC 60870-5-103 FT 1.2
    /// slave, answering from in-memory tables that LoadMap fills from the map file. Main loops
    /// forever: ReadFrame collects bytes until the line is quiet for 30 ms, then AnswerModbus or
    /// Answer103 turns the frame into a reply, or into null, which sends nothing. Writes change
    /// only those tables, so they last until the process ends. In IEC 103 mode, a general
    /// interrogation queues class 1 ASDUs for class 1 polls to dequeue, and every reply sets the
    /// ACD bit while that queue is not empty. Class 2 polls cycle through the measurands in map
    /// order.
    /// </summary>
    public class Program
    {
        // Modbus tables: coil (FC 01/05), input (FC 02), holding (FC 03/06/10), inreg (FC 04), comm (FC 46 sub-function).
        private readonly Dictionary<string, Dictionary<int, int>> tables = new Dictionary<string, Dictionary<int, int>>();
        // IEC 103: double points sent on general interrogation (ASDU 1) and measurands sent on class 2 polls (ASDU 3/9).
        private readonly List<int[]> doublePoints = new List<int[]>();
        private readonly List<int[]> measurands = new List<int[]>();
        private readonly Queue<byte[]> class1 = new Queue<byte[]>();
        // IEC 103 settings (answer to the settings request, information number 83): CT/Io secondary and primary, frequency, sensor, scale.
        private int[] settings;
        private int nextMeasurand;
        private byte station = 1;
        private bool iec103;
        private bool badCrc;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: RelaySimulator <pty> <map file> [-address N] [-iec103] [-badcrc]");
                return 2;
            }
            Program relay = new Program();
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "-iec103") relay.iec103 = true;
                else if (args[i] == "-badcrc") relay.badCrc = true;
                else if (args[i] == "-address" && i + 1 < args.Length) relay.station = byte.Parse(args[++i]);
            }
            relay.LoadMap(args[1]);
            SerialPort port = new SerialPort(args[0], 19200, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine("ready " + args[0]);
            while (true)
            {
                byte[] request = ReadFrame(port);
                byte[] reply = relay.iec103 ? relay.Answer103(request) : relay.AnswerModbus(request);
                if (reply != null)
                {
                    port.Write(reply, 0, reply.Length);
                }
            }
        }

        /// <summary>Lines "table address value [value ...]" (consecutive addresses), "dp FUN INF DPI",
        /// "meas ASDU FUN INF value [value ...]"; '#' starts a comment; numbers decimal or 0x hex.</summary>
        private void LoadMap(string path)
        {
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int[] numbers = new int[parts.Length - 1];
                for (int i = 1; i < parts.Length; i++)
                {
                    numbers[i - 1] = parts[i].StartsWith("0x")
                        ? int.Parse(parts[i].Substring(2), NumberStyles.HexNumber)
                        : int.Parse(parts[i], CultureInfo.InvariantCulture);
                }
                if (parts[0] == "dp") doublePoints.Add(numbers);
                else if (parts[0] == "meas") measurands.Add(numbers);
                else if (parts[0] == "settings") settings = numbers;
                else
                {
                    for (int i = 1; i < numbers.Length; i++)
                    {
                        Table(parts[0])[numbers[0] + i - 1] = numbers[i] & 0xFFFF;
                    }
                }
            }
        }

        private Dictionary<int, int> Table(string name)
        {
            if (!tables.ContainsKey(name)) tables[name] = new Dictionary<int, int>();
            return tables[name];
        }

        /// <summary>One frame: the bytes that arrive until the line is quiet for 30 ms.</summary>
        private static byte[] ReadFrame(SerialPort port)
        {
            List<byte> frame = new List<byte>();
            port.ReadTimeout = SerialPort.InfiniteTimeout;
            frame.Add((byte)port.ReadByte());
            port.ReadTimeout = 30;
            byte[] buffer = new byte[512];
            while (true)
            {
                try
                {
                    int n = port.Read(buffer, 0, buffer.Length);
                    for (int i = 0; i < n; i++) frame.Add(buffer[i]);
                }
                catch (TimeoutException)
                {
                    return frame.ToArray();
                }
            }
        }

        #region Modbus RTU

        public static ushort Crc(byte[] frame, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        private byte[] Reply(List<byte> body)
        {
            ushort crc = Crc(body.ToArray(), body.Count);
            body.Add((byte)crc);
            body.Add((byte)((crc >> 8) ^ (badCrc ? 0xFF : 0)));
            return body.ToArray();
        }

        private byte[] Exception(byte fc, byte code)
        {
            return Reply(new List<byte>(new byte[] { station, (byte)(fc | 0x80), code }));
        }

        private byte[] AnswerModbus(byte[] f)
        {
            // Address 0 gets no action here, unlike a Modbus slave, which carries out a broadcast
            // write without replying.
            if (f.Length < 4 || f[0] != station) return null;
            ushort crc = Crc(f, f.Length - 2);
            if (f[f.Length - 2] != (byte)crc || f[f.Length - 1] != (byte)(crc >> 8)) return null;
            byte fc = f[1];
            if (fc == 0x46)
            {
                Dictionary<int, int> comm = Table("comm");
                int value = f[2] == 1 ? station : comm.ContainsKey(f[2]) ? comm[f[2]] : -1;
                if (value < 0) return Exception(fc, 2);
                return Reply(new List<byte>(new byte[] { station, fc, 1, (byte)value }));
            }
            if (f.Length < 8) return Exception(fc, 3);
            int start = (f[2] << 8) | f[3];
            // The quantity is not range-checked, unlike the Modbus specification, which answers
            // exception 3 for a quantity of 0 or one above the limit for the function. Here a
            // quantity of 0 gives a normal reply with no data.
            int count = (f[4] << 8) | f[5];
            List<byte> body = new List<byte>(new byte[] { station, fc });
            switch (fc)
            {
                case 0x01:
                case 0x02:
                    {
                        Dictionary<int, int> bits = Table(fc == 1 ? "coil" : "input");
                        byte[] data = new byte[(count + 7) / 8];
                        for (int i = 0; i < count; i++)
                        {
                            if (!bits.ContainsKey(start + i)) return Exception(fc, 2);
                            if (bits[start + i] != 0) data[i / 8] |= (byte)(1 << (i % 8));
                        }
                        body.Add((byte)data.Length);
                        body.AddRange(data);
                        return Reply(body);
                    }
                case 0x03:
                case 0x04:
                    {
                        Dictionary<int, int> registers = Table(fc == 3 ? "holding" : "inreg");
                        body.Add((byte)(2 * count));
                        for (int i = 0; i < count; i++)
                        {
                            if (!registers.ContainsKey(start + i)) return Exception(fc, 2);
                            body.Add((byte)(registers[start + i] >> 8));
                            body.Add((byte)registers[start + i]);
                        }
                        return Reply(body);
                    }
                case 0x05:
                case 0x06:
                    {
                        Dictionary<int, int> table = Table(fc == 5 ? "coil" : "holding");
                        if (!table.ContainsKey(start)) return Exception(fc, 2);
                        // Any FC 05 value other than 0xFF00 clears the coil, unlike the Modbus
                        // specification, which answers exception 3 for values other than 0x0000
                        // and 0xFF00.
                        table[start] = fc == 5 ? (count == 0xFF00 ? 1 : 0) : count;
                        body.AddRange(new byte[] { f[2], f[3], f[4], f[5] });
                        return Reply(body);
                    }
                case 0x10:
                    {
                        Dictionary<int, int> holding = Table("holding");
                        for (int i = 0; i < count; i++)
                        {
                            // The byte count in f[6] is never compared with 2 × quantity, unlike
                            // the Modbus specification, which answers exception 3 when they
                            // differ.
                            if (!holding.ContainsKey(start + i) || f.Length < 9 + 2 * count) return Exception(fc, 2);
                        }
                        for (int i = 0; i < count; i++)
                        {
                            holding[start + i] = (f[7 + 2 * i] << 8) | f[8 + 2 * i];
                        }
                        body.AddRange(new byte[] { f[2], f[3], f[4], f[5] });
                        return Reply(body);
                    }
                default:
                    return Exception(fc, 1);
            }
        }

        #endregion

        #region IEC 60870-5-103 (FT 1.2)

        private byte[] Fixed(int function)
        {
            byte c = (byte)(function | (class1.Count > 0 ? 0x20 : 0));
            return new byte[] { 0x10, c, station, (byte)(c + station), 0x16 };
        }

        private byte[] Variable(params byte[] asdu)
        {
            byte[] frame = new byte[asdu.Length + 8];
            frame[0] = frame[3] = 0x68;
            frame[1] = frame[2] = (byte)(asdu.Length + 2);
            frame[4] = (byte)(0x08 | (class1.Count > 0 ? 0x20 : 0));
            frame[5] = station;
            Array.Copy(asdu, 0, frame, 6, asdu.Length);
            byte sum = 0;
            for (int i = 4; i < frame.Length - 2; i++) sum += frame[i];
            frame[frame.Length - 2] = sum;
            frame[frame.Length - 1] = 0x16;
            return frame;
        }

        /// <summary>Measurand as the relay sends it: sign in bit 15, 12-bit magnitude in bits 14..3.</summary>
        private static int Measurand(int value)
        {
            return value < 0 ? 0x8000 | ((4096 + value) << 3) : (value << 3) & 0x7FF8;
        }

        private byte[] Answer103(byte[] f)
        {
            byte c, address;
            if (f.Length >= 5 && f[0] == 0x10)
            {
                c = f[1];
                address = f[2];
                if (f[3] != (byte)(c + address)) return null;
            }
            else if (f.Length >= 6 && f[0] == 0x68 && f.Length >= f[1] + 6)
            {
                c = f[4];
                address = f[5];
                byte sum = 0;
                for (int i = 4; i < 4 + f[1]; i++) sum += f[i];
                if (f[4 + f[1]] != sum) return null;
                if (address == station && f[6] == 7 && f.Length >= 15)
                {
                    // General interrogation: every double point (ASDU 1, COT 9), then the termination (ASDU 8, COT 10).
                    foreach (int[] dp in doublePoints)
                    {
                        class1.Enqueue(new byte[] { 1, 0x81, 9, station, (byte)dp[0], (byte)dp[1], (byte)dp[2], 0, 0, 0, 0, f[12] });
                    }
                    class1.Enqueue(new byte[] { 8, 0x81, 10, station, 0xFF, 0, f[12] });
                }
                if (address == station && f[6] == 0xFD && f[10] == 83 && settings != null)
                {
                    // Settings request (private ASDU 0xFD): four 16-bit ratings (LSB first), then frequency, sensor, scale.
                    List<byte> data = new List<byte>(new byte[] { 0xFD, 0x81, 5, station });
                    for (int i = 0; i < 4; i++) { data.Add((byte)settings[i]); data.Add((byte)(settings[i] >> 8)); }
                    for (int i = 4; i < 7; i++) data.Add((byte)settings[i]);
                    return Variable(data.ToArray());
                }
            }
            else
            {
                return null;
            }
            if (address != station) return null;
            switch (c & 0x0F)
            {
                case 0x00:
                case 0x07:
                    // A reset only acknowledges here and clears the queue, unlike the IEC 103
                    // start-up procedure, in which the slave then offers an identification ASDU 5
                    // as class 1 data.
                    if (f[0] == 0x10) class1.Clear();
                    return Fixed(0x00);
                case 0x03:
                    return Fixed(0x00);
                case 0x0A:
                    if (class1.Count == 0) return Fixed(0x09);
                    byte[] asdu = class1.Dequeue();
                    return Variable(asdu);
                case 0x0B:
                    {
                        if (measurands.Count == 0) return Fixed(0x09);
                        int[] m = measurands[nextMeasurand++ % measurands.Count];
                        List<byte> data = new List<byte>(new byte[] { (byte)m[0], (byte)(m.Length - 3), 2, station, (byte)m[1], (byte)m[2] });
                        for (int i = 3; i < m.Length; i++)
                        {
                            int raw = Measurand(m[i]);
                            data.Add((byte)raw);
                            data.Add((byte)(raw >> 8));
                        }
                        return Variable(data.ToArray());
                    }
                default:
                    return Fixed(0x01);
            }
        }

        #endregion
    }
}
