/*
 * A Windows Forms dialog reads and writes one over-frequency setting of a device over a serial
 * link and plots the resulting active-power curve. On load it fills the 31 selectable percentages
 * and the Mapping table, draws the curve, reads the port and slave number from Setting.con, and
 * starts a read. A one-second timer walks the field stage through a short sequence. Stage 0 sends
 * a read request, stage 1 checks the reply and selects the matching row, stage 2 sends the chosen
 * row as a write, and stage 3 checks the write reply. Frames end in a Modbus-style CRC-16 that
 * AddCRC builds and CheckCRC verifies, and both buttons stay disabled while an exchange is
 * pending.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolarEasySettingTool
{
    public class Active_Power_Feed : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button button2;
        private Label label25;
        private System.Windows.Forms.Timer timer1;
        private PictureBox pictureBox1;
        private Label label1;
        private Label label2;
        private ComboBox comboBox8;
        private Label label3;
        private Button button1;

        /// <summary>
        /// Row i belongs to combo item i (2.0 + 0.1·i percent). Column 0 is sent as a 16-bit value
        /// in the first register. Column 1 is both the low byte sent in the second register and the
        /// value a read reply is matched against.
        /// </summary>
        private int[,] Mapping = new int[31, 2];
        private string[] ActiveSetting;
        private string Comport;
        private int SlaveNum;
        private ConnectClass ConnectObj = null;
        /// <summary>
        /// Step of the timer sequence: 0 and 1 read, 2 and 3 write. It is left at 2 after a read
        /// and at 3 after a write, and only ReadData and the buttons set it again.
        /// </summary>
        private int stage = 0;
        public Active_Power_Feed()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button2 = new Button();
            this.label25 = new Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.comboBox8 = new ComboBox();
            this.label3 = new Label();
            this.button1 = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // button2
            // 
            this.button2.Location = new Point(12, 12);
            this.button2.Name = "button2";
            this.button2.Size = new Size(118, 25);
            this.button2.TabIndex = 34;
            this.button2.Text = "Reload";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // label25
            // 
            this.label25.Font = new Font("新細明體", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.label25.ForeColor = Color.Red;
            this.label25.Location = new Point(145, 14);
            this.label25.Name = "label25";
            this.label25.Size = new Size(158, 23);
            this.label25.TabIndex = 35;
            this.label25.Text = "Dissconnect";
            this.label25.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox1.Location = new Point(12, 92);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(779, 334);
            this.pictureBox1.TabIndex = 36;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Font = new Font("新細明體", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(136)));
            this.label1.ForeColor = Color.Black;
            this.label1.Location = new Point(206, 61);
            this.label1.Name = "label1";
            this.label1.Size = new Size(329, 23);
            this.label1.TabIndex = 37;
            this.label1.Text = "Active Power Feed-in at Over Frequency";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.Font = new Font("新細明體", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.label2.ForeColor = Color.Black;
            this.label2.Location = new Point(176, 438);
            this.label2.Name = "label2";
            this.label2.Size = new Size(158, 23);
            this.label2.TabIndex = 38;
            this.label2.Text = "Statismo:";
            this.label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // comboBox8
            // 
            this.comboBox8.DropDownHeight = 100;
            this.comboBox8.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox8.Font = new Font("新細明體", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.comboBox8.FormattingEnabled = true;
            this.comboBox8.IntegralHeight = false;
            this.comboBox8.Location = new Point(340, 438);
            this.comboBox8.Name = "comboBox8";
            this.comboBox8.Size = new Size(105, 24);
            this.comboBox8.TabIndex = 39;
            // 
            // label3
            // 
            this.label3.Font = new Font("新細明體", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.label3.ForeColor = Color.Black;
            this.label3.Location = new Point(451, 438);
            this.label3.Name = "label3";
            this.label3.Size = new Size(32, 23);
            this.label3.TabIndex = 40;
            this.label3.Text = "%";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // button1
            // 
            this.button1.Location = new Point(506, 438);
            this.button1.Name = "button1";
            this.button1.Size = new Size(118, 25);
            this.button1.TabIndex = 41;
            this.button1.Text = "Send";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // Active_Power_Feed
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new Size(804, 480);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBox8);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label25);
            this.Controls.Add(this.button2);
            this.MaximizeBox = false;
            this.Name = "Active_Power_Feed";
            this.Text = "Active_Power_Feed";
            this.Load += new EventHandler(this.Active_Power_Feed_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        private void Active_Power_Feed_Load(object sender, EventArgs e)
        {
            label25.Text = "";
            // Items run from 2.0 (i = 0) to 5.0 (i = 30), so an item's index is also its Mapping
            // row.
            for(int i = 0;i<31;i++)
            {
                double num = 2.0 + i * 0.1;
                comboBox8.Items.Add(num.ToString("0.0"));
            }
            // A selection must exist before DrawInit, which converts comboBox8.Text to a number;
            // "2.4" is item 4.
            comboBox8.SelectedItem = double.Parse("2.4", new System.Globalization.CultureInfo("zh-TW").NumberFormat).ToString("0.0");
            Mapping[0, 0] = 24366; Mapping[0, 1] = 135;
            Mapping[1, 0] = 24343; Mapping[1, 1] = 129;
            Mapping[2, 0] = 24319; Mapping[2, 1] = 123;
            Mapping[3, 0] = 24295; Mapping[3, 1] = 118;
            Mapping[4, 0] = 24272; Mapping[4, 1] = 113;
            Mapping[5, 0] = 24248; Mapping[5, 1] = 109;
            Mapping[6, 0] = 24225; Mapping[6, 1] = 105;
            Mapping[7, 0] = 24201; Mapping[7, 1] = 101;
            Mapping[8, 0] = 24178; Mapping[8, 1] = 97;
            Mapping[9, 0] = 24155; Mapping[9, 1] = 94;
            Mapping[10, 0] = 24131; Mapping[10, 1] = 91;
            Mapping[11, 0] = 24108; Mapping[11, 1] = 88;
            Mapping[12, 0] = 24085; Mapping[12, 1] = 86;
            Mapping[13, 0] = 24062; Mapping[13, 1] = 83;
            Mapping[14, 0] = 24038; Mapping[14, 1] = 81;
            Mapping[15, 0] = 24015; Mapping[15, 1] = 78;
            Mapping[16, 0] = 23992; Mapping[16, 1] = 76;
            Mapping[17, 0] = 23969; Mapping[17, 1] = 74;
            Mapping[18, 0] = 23946; Mapping[18, 1] = 72;
            Mapping[19, 0] = 23923; Mapping[19, 1] = 71;
            Mapping[20, 0] = 23901; Mapping[20, 1] = 69;
            Mapping[21, 0] = 23878; Mapping[21, 1] = 67;
            Mapping[22, 0] = 23855; Mapping[22, 1] = 66;
            Mapping[23, 0] = 23832; Mapping[23, 1] = 64;
            Mapping[24, 0] = 23810; Mapping[24, 1] = 63;
            Mapping[25, 0] = 23787; Mapping[25, 1] = 62;
            Mapping[26, 0] = 23764; Mapping[26, 1] = 60;
            Mapping[27, 0] = 23742; Mapping[27, 1] = 59;
            Mapping[28, 0] = 23719; Mapping[28, 1] = 58;
            Mapping[29, 0] = 23697; Mapping[29, 1] = 57;
            Mapping[30, 0] = 23674; Mapping[30, 1] = 56;
            // Drawing comes before ReadConfig and ReadData, so the default curve is shown while
            // the first read is pending.
            DrawInit();
            ReadConfig();
            ReadData();
        }

        private void ReadConfig()
        {
            string filepath = Application.StartupPath + "\\Setting.con";
            string[] Setting = System.IO.File.ReadAllLines(filepath);
            // The fifth line of Setting.con holds this dialog's comma-separated settings: field 0
            // is the port name and field 1 the slave number. A shorter file or a non-numeric field
            // throws here.
            ActiveSetting = Setting[4].Split(',');
            Comport = ActiveSetting[0];
            SlaveNum = Convert.ToInt16(ActiveSetting[1]);
        }

        private void ReadData() 
        {
            if (ConnectObj != null)
            {
                // Any earlier connection is closed before a new one is opened in the same field.
                ConnectObj.DisConnect();
            } 
            ConnectObj = new ConnectClass();
            ConnectObj.SetDevice(Comport,9600);
            label25.Text = "Reading";
            label25.ForeColor = System.Drawing.Color.Red;
            // Buttons stay disabled until the timer reaches the end of the exchange, so a click
            // cannot change stage halfway.
            button1.Enabled = false;
            button2.Enabled = false;

            stage = 0;
            timer1.Enabled = true;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            
            // Each tick does one step, so a reply is fetched one interval (1000 ms) after its
            // request was handed to ConnectObj.
            switch (stage) 
            {
                case 0:
                    // Reads two registers starting at 0xCF20 with no payload.
                    byte[] send = MakeSendByte("Read CF", SlaveNum, new byte[0]);
                    ConnectObj.SetCommand(send);
                    stage = 1;
                    break;
                case 1:
                    byte[] receive = ConnectObj.GetReceive();
                    // An empty or missing reply and a failed CRC both end the read as
                    // Disconnected. Either way the buttons come back and stage moves to 2 with the
                    // timer stopped, waiting for Send.
                    if (receive == null || receive.Length == 0)
                    {
                        label25.Text = "Disconnected";
                        label25.ForeColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        if (CheckCRC(receive))
                        {
                            // Byte 6 is the low byte of the second register in the reply. A match
                            // is selected and drawn; if no row of Mapping matches it, the current
                            // selection and curve stay as they are.
                            int lsb_reg = receive[6];
                            for (int i = 0; i < 31; i++)
                            {
                                if (lsb_reg == Mapping[i, 1])
                                {
                                    comboBox8.SelectedIndex = i;
                                    DrawInit();
                                    break;
                                }
                            }
                            label25.Text = "Connected";
                            label25.ForeColor = System.Drawing.Color.Blue;
                        }
                        else
                        {
                            label25.Text = "Disconnected";
                            label25.ForeColor = System.Drawing.Color.Red;
                        }
                    }
                    button1.Enabled = true;
                    button2.Enabled = true;
                    timer1.Enabled = false;
                    stage = 2;
                    break;
                case 2:
                    byte[] Data = new byte[4];
                    // Example: row 4 holds 24272, giving Data[0] = 94 and Data[1] = 208 (94·256 +
                    // 208 = 24272), and Data[3] is 113. A selection is made at load, so
                    // SelectedIndex is a valid row here.
                    Data[0] = Convert.ToByte(Math.Floor(Mapping[comboBox8.SelectedIndex, 0] / 256.0));
                    Data[1] = Convert.ToByte(Math.Floor(Mapping[comboBox8.SelectedIndex, 0] % 256.0));
                    Data[2] = 0;
                    Data[3] = Convert.ToByte(Math.Floor(Mapping[comboBox8.SelectedIndex, 1] % 256.0));
                    send = MakeSendByte("Write CF", SlaveNum, Data);
                    ConnectObj.SetCommand(send);
                    stage = 3;
                    break;
                case 3:
                    receive = ConnectObj.GetReceive();
                    if (receive == null || receive.Length == 0)
                    {
                        label25.Text = "Disconnected";
                        label25.ForeColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        if (CheckCRC(receive))
                        {
                            // A good write reply echoes the slave number, the address 0xCF20 in
                            // bytes 2 and 3, and the register count 2 in byte 5; anything else
                            // counts as Disconnected.
                            if(receive[0]==SlaveNum && receive[2]==0xCF && receive[3]==0x20 && receive[5] == 2)
                            {
                                label25.Text = "Success";
                                label25.ForeColor = System.Drawing.Color.Blue;
                            }
                            else 
                            {
                                label25.Text = "Disconnected";
                                label25.ForeColor = System.Drawing.Color.Red;
                            }
                        }
                        else
                        {
                            label25.Text = "Disconnected";
                            label25.ForeColor = System.Drawing.Color.Red;
                        }
                    }
                    // Stage stays at 3, so the timer only runs again after a button sets a new
                    // stage.
                    timer1.Enabled = false;
                    button1.Enabled = true;
                    button2.Enabled = true;
                    break;
            }
        }

        #region "工具函數"
        /// <summary>
        /// Builds a complete frame including the CRC. func must be "Read CF" or "Write CF", and for
        /// the write Data needs at least four bytes.
        /// </summary>
        private byte[] MakeSendByte(string func, int SlaveID, byte[] Data)
        {
            byte[] result = null;
            if (func == "Read CF")
            {
                result = new byte[8];
                result[0] = Convert.ToByte(SlaveID);
                result[1] = 0x03;
                result[2] = 0xCF;
                result[3] = 0x20;
                result[4] = 0x00;
                result[5] = 0x02;
            }
            else if (func == "Write CF")
            {
                // Write frame: slave, function 0x64, address 0xCF20, register count 2, byte count
                // 4, four data bytes, then two CRC bytes, 13 in all.
                result = new byte[13];
                result[0] = Convert.ToByte(SlaveID);
                result[1] = 0x64;
                result[2] = 0xCF;
                result[3] = 0x20;
                result[4] = 0x00;
                result[5] = 0x02;
                result[6] = 0x04;
                result[7] = Data[0];
                result[8] = Data[1];
                result[9] = Data[2];
                result[10] = Data[3];
            }
            // The last two bytes are left zero above and filled in place by AddCRC.
            result = AddCRC(result);
            return result;
        }

        /// <summary>
        /// Computes the Modbus CRC-16 (start 0xFFFF, reflected polynomial 0xA001) over all but the
        /// last two bytes. It stores the result low byte first in those two bytes, modifying and
        /// returning the same array.
        /// </summary>
        private byte[] AddCRC(byte[] CalCRC)
        {
            long crcnum = 0xFFFF;
            for (int i = 0; i < CalCRC.Length - 2; i++)
            {
                crcnum = crcnum ^ CalCRC[i];
                for (int j = 0; j < 8; j++)
                {
                    // Testing for odd and halving the non-negative value is the usual shift-right
                    // step on the lowest bit.
                    if (crcnum % 2 != 0)
                    {
                        crcnum = (crcnum / 2);
                        crcnum = (crcnum ^ 0xA001);
                    }
                    else crcnum = crcnum / 2;
                }
            }
            CalCRC[CalCRC.Length - 2] = Convert.ToByte(crcnum % 256);
            CalCRC[CalCRC.Length - 1] = Convert.ToByte(crcnum / 256);
            return CalCRC;
        }

        /// <summary>
        /// Recomputes the same CRC over all but the last two bytes and compares it with the stored
        /// low-then-high value. Any exception, such as from a null or one-byte array, gives false,
        /// and a two-byte array passes only when both bytes are 0xFF.
        /// </summary>
        private bool CheckCRC(byte[] checkmsg)
        {
            bool result = false;
            try
            {
                long crcnum;
                long crcnum2;
                long crcnum3;
                crcnum2 = checkmsg[checkmsg.Length - 2];
                crcnum3 = checkmsg[checkmsg.Length - 1];
                crcnum = crcnum3 * 256 + crcnum2;
                long ffff = 0xFFFF;
                for (int i = 0; i < checkmsg.Length - 2; i++)
                {
                    ffff ^= checkmsg[i];
                    for (int j = 0; j < 8; j++)
                    {
                        if (ffff % 2 != 0)
                        {
                            ffff = ffff / 2;
                            ffff ^= 0xA001;
                        }
                        else
                            ffff = ffff / 2;
                    }
                }
                result = (crcnum == ffff);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Redraws the whole chart into a new bitmap from the current combo text. The plot area
        /// spans x 100 to 760 and y 11 to 251. Each 40 px vertically is 20 percent, from 120% at
        /// the top to 0% at the bottom. Each 66 px horizontally is 0.5 Hz, from 47.0 Hz at x 100 to
        /// 52.0 Hz at x 760.
        /// </summary>
        private void DrawInit()
        {
            Graphics Canvas;
            Bitmap myBitmap = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            Canvas = Graphics.FromImage(myBitmap);
            SolidBrush BackgroundBrush = new SolidBrush(System.Drawing.Color.AliceBlue);
            Rectangle rect = new Rectangle(0, 0, pictureBox1.Width, pictureBox1.Height);
            Canvas.FillRectangle(BackgroundBrush, rect);
            // 畫外框
            rect = new Rectangle(100, 11, 660, 240);
            Pen BorderPen = new Pen(Color.DarkBlue, 1);
            Pen LinePen = new Pen(Color.Gray, 1);
            Pen ActivePen = new Pen(Color.DarkBlue, 3);
            Canvas.DrawRectangle(BorderPen, rect);
            BackgroundBrush.Dispose();
            BackgroundBrush = new SolidBrush(System.Drawing.Color.LightBlue);
            rect = new Rectangle(101, 11, 660, 240);
            Canvas.FillRectangle(BackgroundBrush, rect);

            //畫X與Y軸刻度
            //畫橫線
            for(int i=0;i<7;i++)
            {
                if (i != 6)
                {
                    Canvas.DrawLine(LinePen, 101, 11 + 40 * i, 760, 11 + 40 * i);
                }
                Canvas.DrawString((120 - i * 20).ToString() + "%", new System.Drawing.Font("Times New Roman", 12), new SolidBrush(Color.Black), 55, 4 + 40 * i);                
            }
            Canvas.DrawString("Frequency (Hz)", new System.Drawing.Font("Times New Roman", 16), new SolidBrush(Color.Black), 350, 285);
            //畫X與Y軸刻度
            //畫直線
            for (int i = 0; i < 11; i++)
            {
                if (i != 0)
                {
                    Canvas.DrawLine(LinePen, 100 + 66 * i, 11, 100 + 66 * i, 250);
                }
                Canvas.DrawString((47 + i * 0.5).ToString("00.0"), new System.Drawing.Font("Times New Roman", 12), new SolidBrush(Color.Black), 100 + 66 * i - 20, 255);
            }
            Canvas.DrawString("P", new System.Drawing.Font("Times New Roman", 16), new SolidBrush(Color.Black), 20, 120);
            //畫線
            Canvas.DrawLine(ActivePen, 101, 51, 537, 51);
            // The 100% line runs at y 51 up to x 537, about 50.3 Hz. Target is the frequency where
            // the curve falls to 0%: 50.3 Hz raised by value percent, so 2.4 gives 51.5072 Hz.
            float value = Convert.ToSingle(comboBox8.Text);
            double Target = 50.3 + (50.3 * value / 100.0);
            // Above 3.4 the zero point lies beyond the 52 Hz edge, so the falling line is cut at
            // the right border instead of reaching 0%.
            if (value > 3.4 && value.ToString() != "3.4")
            {
                // EndPoint converts Target to a pixel offset from x 100: whole 0.5 Hz steps times
                // 66, plus the remainder scaled to 66 px per 0.5 Hz. For value 5.0, Target is
                // 52.815 and EndPoint is 11·66 + 41.58, rounded to 768.
                int EndPoint = Convert.ToInt16(Math.Floor((Target - 47) / 0.5) * 66 + Target % 0.5*10/5*66);
                double x1 = 436;
                double y1 = 40;
                double x2 = EndPoint;
                double y2 = 240;
                // A is the slope of the line toward EndPoint at 0% in an offset frame, and the
                // curve's y at the right border is 51 + A·225. For 5.0, A ≈ 0.602 and Target2 is
                // "147", so the line ends at (761, 187) and then drops to the bottom.
                double A = (y2 - y1) / (x2 - x1);
                string Target2 = (A * 225 + 11).ToString("0");
                Canvas.DrawLine(ActivePen, 537, 51, 761, Convert.ToInt16(Target2)+40);
                Canvas.DrawLine(ActivePen, 761, Convert.ToInt16(Target2) + 40, 761, 252);
            }
            else
            {
                // For 2.4, EndPoint is 594 + 0.95, rounded to 595, so the line falls from (537,
                // 51) to (695, 251) and then runs along 0%.
                int EndPoint = Convert.ToInt16(Math.Floor((Target - 47) / 0.5) * 66 + Target % 0.5 * 10/5 * 66);
                Canvas.DrawLine(ActivePen, 537, 51, EndPoint + 100, 251);
                Canvas.DrawLine(ActivePen, EndPoint + 100, 251, 761, 251);
            }
            
            Canvas.Dispose();
            BorderPen.Dispose();
            LinePen.Dispose();
            ActivePen.Dispose();
            BackgroundBrush.Dispose();
            // The previous curve is released once the new one is shown.
            Image OldImage = pictureBox1.Image;
            pictureBox1.Image = myBitmap;
            if (OldImage != null)
            {
                OldImage.Dispose();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Redrawing first shows the curve for the value about to be sent.
            DrawInit();
            label25.Text = "Writting";
            label25.ForeColor = System.Drawing.Color.Red;
            // Starting at stage 2 skips the read and writes the selected row.
            stage = 2;
            timer1.Enabled = true;
            button1.Enabled = false;
            button2.Enabled = false;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Reload reuses the existing ConnectObj and the settings read at load; it does not
            // reread Setting.con.
            button1.Enabled = false;
            button2.Enabled = false;
            stage = 0;
            timer1.Enabled = true;
            label25.Text = "Reading";
            label25.ForeColor = System.Drawing.Color.Red;
        }
        #endregion
    }
}
