/*
 * Reads integers from the console, sends each over a 9600-baud serial port as two bytes (high byte
 * first), then reads two bytes back and prints them recombined; end of input or -1 stops the loop.
 */
using System;
using System.IO.Ports;

namespace SeniorDesignSocketPing {
	class Program {
		SerialPort serialPort1;

		static void Main(string[] args) {
			new Program().run();
		}

		public void run() {
			serialPort1 = new SerialPort("COM4", 9600);
			serialPort1.Open();
			if(!serialPort1.IsOpen)
				return;
			serialPort1.DtrEnable = true;
			while(true) {
				Console.Write("Send a number to the AVR: ");
				string s = Console.ReadLine();
				if(s == null)
					return;
				try {
					int n = int.Parse(s);
					if(n == -1)
						return;
					byte[] x = new byte[2];
					// Only the low 16 bits are sent: 300 gives 1 and 44, and 70000 gives 17 and
					// 112.
					x[0] = (byte)((n & 0xFF00) >> 8);
					x[1] = (byte)(n & 0xFF);
					Console.WriteLine("Sending {0} (which is {1} {2})", n, x[0], x[1]);
					serialPort1.Write(x, 0, 2);
					Console.WriteLine("Sent.");

					// Each read waits until a byte arrives, since no read timeout is set here.
					int x1 = serialPort1.ReadByte();
					int x2 = serialPort1.ReadByte();
					Console.WriteLine("I recieved this: {0} ({1} {2})", (x1 << 8) + x2, x1, x2);

				} catch(FormatException) {
					Console.WriteLine("Not a number.");
				} catch(Exception e) {
					Console.WriteLine("Something happened. " + e.Message);
				}
			}
		}

	}
}
