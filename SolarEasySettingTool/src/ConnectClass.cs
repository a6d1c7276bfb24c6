using System.IO.Ports;

namespace SolarEasySettingTool
{
    /// <summary>
    /// The serial link to the inverters: 8 data bits, no parity, one stop bit. A port that cannot
    /// be opened leaves the link closed; a command is then dropped and a receive is empty, so the
    /// forms show the units as disconnected.
    /// </summary>
    public class ConnectClass
    {
        private SerialPort Port = new SerialPort();

        public void SetDevice(string PortName, int BaudRate)
        {
            try
            {
                Port = new SerialPort(PortName, BaudRate, Parity.None, 8, StopBits.One);
                Port.Open();
            }
            catch
            {
                // The port stays closed.
            }
        }

        /// <summary>
        /// Drops whatever is still waiting, so the next receive holds only the answer to this frame.
        /// </summary>
        public void SetCommand(byte[] Command)
        {
            if (Port.IsOpen)
            {
                Port.DiscardInBuffer();
                Port.Write(Command, 0, Command.Length);
            }
        }

        public byte[] GetReceive()
        {
            if (!Port.IsOpen || Port.BytesToRead == 0)
            {
                return new byte[0];
            }
            byte[] receive = new byte[Port.BytesToRead];
            int count = Port.Read(receive, 0, receive.Length);
            System.Array.Resize(ref receive, count);
            return receive;
        }

        public void DisConnect()
        {
            if (Port.IsOpen)
            {
                Port.Close();
            }
        }
    }
}
