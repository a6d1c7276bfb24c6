/*
 * Shows and adjusts a generation limit percentage on a set of serial-linked units. ReadConfig
 * reads the port and slave IDs from Setting.con, builds one row of controls per unit and starts
 * Maintimer. Maintimer polls each unit's register with a send tick and a receive tick, marks the
 * row connected or disconnected, and advances the progress bar until timer1 reports the load and
 * re-enables the controls. A row's button (through WriteCommand) or the top Send button (through
 * button1_Click) starts WriteTimer, which writes the register, reads it back and shows the
 * read-back. Frames come from MakeSendByte and AddCRC, replies pass through CheckCRC, and all
 * handlers share ConnectObj, the row array and the step fields.
 */
namespace SolarEasySettingTool
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using SolarEasySettingTool.Properties;

    /// <summary>
    /// The three WinForms timers tick on the UI thread, so their handlers never run at the same
    /// time. Each handler keeps its progress in fields between ticks instead of waiting on the
    /// serial link.
    /// </summary>
    public class PV_Capacity_Adjustment_Tool : Form
    {
        /// <summary>
        /// Owns the three timers, so disposing it in Dispose also disposes them.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// One row of controls per unit. Element k is unit k+1 in MachineIndex terms and is the
        /// same slot WriteIndex points at.
        /// </summary>
        private CapacityContent[] CapacityCon;
        /// <summary>
        /// The comma fields of the config's second line: port, unit count, then the slave IDs from
        /// index 2 on.
        /// </summary>
        private string[] CapaSetting;
        /// <summary>
        /// Write state for WriteTimer_Tick, from 1 to 4. It must be back at 1 before a new write
        /// starts.
        /// </summary>
        private int CapaStep = 1;
        /// <summary>
        /// Batch snapshot with one row per unit: the row index, the slave ID text, and either the
        /// target percent or the marker "Disconnected".
        /// </summary>
        private string[,] CapaUnitsInfo;
        private Button button1;
        private Button button2;
        private Button button6;
        private ComboBox comboBox9;
        private ConnectClass ConnectObj;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        /// <summary>
        /// 1-based position of the unit being polled, so its row is CapacityCon[MachineIndex - 1].
        /// </summary>
        private int MachineIndex = 1;
        /// <summary>
        /// 0 means the next Maintimer tick sends a read, and 1 means it collects the reply.
        /// </summary>
        private int MainStep = 0;
        private Timer Maintimer;
        /// <summary>
        /// Row count read from the config. It is used to size the row array and to detect the last
        /// unit for the progress bar.
        /// </summary>
        private int NumofMach = 0;
        private Panel panel1;
        private Panel panel2;
        private PV_Capacity_Adj_Setting PVCapaSetting;
        /// <summary>
        /// Units polled so far in the current load pass. The bar is set to 100 when it equals
        /// NumofMach.
        /// </summary>
        private int progressCounter = 0;
        private ProgressBar progressBar1;
        /// <summary>
        /// Slave ID used by the next poll request. NextMachine sets it from the config field that
        /// matches MachineIndex.
        /// </summary>
        private int SlaveNum = 1;
        private Timer timer1;
        /// <summary>
        /// Row, slave ID text and percent for the write in progress. A single-row write sets them
        /// in WriteCommand, and a batch sets them from CapaUnitsInfo on each tick.
        /// </summary>
        private int WriteIndex = 0;
        private Timer WriteTimer;
        private string WriteSlave = "";
        private int WritePercent = 0;
        /// <summary>
        /// True while a batch write from the Send button walks the rows, and false for a single-row
        /// write.
        /// </summary>
        private bool AllCapa = false;
        /// <summary>
        /// Row position within the batch snapshot. The batch ends when it reaches the row count.
        /// </summary>
        private int CapaIndex = 0;
        /// <summary>
        /// Set when a batch target had to be clamped. The batch end shows a notice and clears it.
        /// </summary>
        private bool ShowRange = false;
        /// <summary>
        /// Set when a batch skipped a row. The batch end shows a notice and clears it.
        /// </summary>
        private bool HaveDisconnect = false;

        public PV_Capacity_Adjustment_Tool()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Disposing the container also stops and frees the timers that InitializeComponent
        /// registered with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. None of the timers is enabled here: ReadConfig starts Maintimer, a
        /// finished load pass starts timer1, and the write handlers start WriteTimer.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PV_Capacity_Adjustment_Tool));
            groupBox1 = new System.Windows.Forms.GroupBox();
            button1 = new System.Windows.Forms.Button();
            comboBox9 = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            label4 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            button6 = new System.Windows.Forms.Button();
            Maintimer = new System.Windows.Forms.Timer(this.components);
            button2 = new System.Windows.Forms.Button();
            groupBox2 = new System.Windows.Forms.GroupBox();
            panel2 = new System.Windows.Forms.Panel();
            label6 = new System.Windows.Forms.Label();
            progressBar1 = new System.Windows.Forms.ProgressBar();
            timer1 = new System.Windows.Forms.Timer(this.components);
            WriteTimer = new System.Windows.Forms.Timer(this.components);
            groupBox1.SuspendLayout();
            panel1.SuspendLayout();
            groupBox2.SuspendLayout();
            panel2.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBox1
            //
            groupBox1.Controls.Add(button1);
            groupBox1.Controls.Add(comboBox9);
            groupBox1.Controls.Add(label1);
            groupBox1.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            groupBox1.ForeColor = System.Drawing.SystemColors.HotTrack;
            groupBox1.Location = new System.Drawing.Point(234, 9);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(325, 88);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "All Unit Setting";
            //
            // button1
            //
            button1.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            button1.ForeColor = System.Drawing.SystemColors.InfoText;
            button1.Location = new System.Drawing.Point(239, 35);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 20;
            button1.Text = "Send";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(this.button1_Click);
            //
            // comboBox9
            //
            comboBox9.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBox9.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            comboBox9.ForeColor = System.Drawing.SystemColors.InfoText;
            comboBox9.FormattingEnabled = true;
            comboBox9.Items.AddRange(new object[] {
            "+10%",
            "+9%",
            "+8%",
            "+7%",
            "+6%",
            "+5%",
            "+4%",
            "+3%",
            "+2%",
            "+1%",
            "  0%",
            " -1%",
            " -2%",
            " -3%",
            " -4%",
            " -5%",
            " -6%",
            " -7%",
            " -8%",
            " -9%",
            " -10%",});
            comboBox9.Location = new System.Drawing.Point(145, 37);
            comboBox9.Name = "comboBox9";
            comboBox9.Size = new System.Drawing.Size(75, 20);
            comboBox9.TabIndex = 19;
            //
            // label1
            //
            label1.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label1.ForeColor = System.Drawing.SystemColors.InfoText;
            label1.Location = new System.Drawing.Point(6, 32);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(133, 28);
            label1.TabIndex = 1;
            label1.Text = "Generation Management :";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // panel1
            //
            panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            panel1.AutoScroll = true;
            panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.Controls.Add(label4);
            panel1.Controls.Add(label3);
            panel1.Controls.Add(label2);
            panel1.Controls.Add(label5);
            panel1.Location = new System.Drawing.Point(0, 154);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(573, 413);
            panel1.TabIndex = 46;
            //
            // label4
            //
            label4.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label4.Location = new System.Drawing.Point(195, 3);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(95, 28);
            label4.TabIndex = 66;
            label4.Text = "Limiting Capacity";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // label3
            //
            label3.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label3.Location = new System.Drawing.Point(109, 3);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(70, 28);
            label3.TabIndex = 62;
            label3.Text = "ID Address";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // label2
            //
            label2.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label2.Location = new System.Drawing.Point(15, 3);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(83, 28);
            label2.TabIndex = 58;
            label2.Text = "Connect Status";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // label5
            //
            label5.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label5.Location = new System.Drawing.Point(311, 3);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(152, 28);
            label5.TabIndex = 50;
            label5.Text = "Generation Management";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // button6
            //
            button6.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            button6.ForeColor = System.Drawing.SystemColors.InfoText;
            button6.Location = new System.Drawing.Point(26, 18);
            button6.Name = "button6";
            button6.Size = new System.Drawing.Size(135, 23);
            button6.TabIndex = 62;
            button6.Text = "Communication Setting";
            button6.UseVisualStyleBackColor = true;
            button6.Click += new System.EventHandler(this.button6_Click);
            //
            // Maintimer
            //
            Maintimer.Interval = 800;
            Maintimer.Tick += new System.EventHandler(this.Maintimer_Tick);
            //
            // button2
            //
            button2.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            button2.ForeColor = System.Drawing.SystemColors.InfoText;
            button2.Location = new System.Drawing.Point(26, 53);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(135, 23);
            button2.TabIndex = 63;
            button2.Text = "Communication Reload";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new System.EventHandler(this.button2_Click);
            //
            // groupBox2
            //
            groupBox2.Controls.Add(button2);
            groupBox2.Controls.Add(button6);
            groupBox2.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            groupBox2.ForeColor = System.Drawing.SystemColors.HotTrack;
            groupBox2.Location = new System.Drawing.Point(10, 9);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(205, 88);
            groupBox2.TabIndex = 64;
            groupBox2.TabStop = false;
            groupBox2.Text = "Communication Control";
            //
            // panel2
            //
            panel2.Controls.Add(label6);
            panel2.Controls.Add(progressBar1);
            panel2.Controls.Add(groupBox2);
            panel2.Controls.Add(groupBox1);
            panel2.Location = new System.Drawing.Point(2, 2);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(571, 146);
            panel2.TabIndex = 65;
            //
            // label6
            //
            label6.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label6.ForeColor = System.Drawing.SystemColors.InfoText;
            label6.Location = new System.Drawing.Point(10, 106);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(97, 28);
            label6.TabIndex = 21;
            label6.Text = "Load Progress :";
            label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // progressBar1
            //
            progressBar1.Location = new System.Drawing.Point(111, 111);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(448, 23);
            progressBar1.TabIndex = 65;
            //
            // timer1
            //
            timer1.Interval = 1000;
            timer1.Tick += new System.EventHandler(this.timer1_Tick);
            //
            // WriteTimer
            //
            WriteTimer.Interval = 600;
            WriteTimer.Tick += new System.EventHandler(this.WriteTimer_Tick);
            //
            // PV_Capacity_Adjustment_Tool
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(573, 567);
            this.Controls.Add(panel2);
            this.Controls.Add(panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "PV_Capacity_Adjustment_Tool";
            this.Text = "PV Generation Management Tool";
            this.Load += new System.EventHandler(this.PV_Capacity_Adjustment_Tool_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PV_Capacity_Adjustment_Tool_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PV_Capacity_Adjustment_Tool_FormClosing);
            groupBox1.ResumeLayout(false);
            panel1.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Runs ReadConfig in first-load mode, which builds the rows and starts the first poll
        /// pass.
        /// </summary>
        private void PV_Capacity_Adjustment_Tool_Load(object sender, EventArgs e)
        {
            ReadConfig(false);
            // Index 10 is "  0%", so a Send without a change rewrites each unit's current value.
            comboBox9.SelectedIndex = 10;

        }
        /// <summary>
        /// The second line of Setting.con is a comma list: port, unit count, then one slave ID per
        /// unit. For example, "COM3,2,5,7" means two units, IDs 5 and 7, on COM3. File or parse
        /// errors are not caught here.
        /// </summary>
        private void ReadConfig(bool Reload)
        {
            // The file is expected next to the executable. Only its second line is read, so the
            // file must have at least two lines.
            string filename = Application.StartupPath + "\\Setting.con";
            string[] config = File.ReadAllLines(filename);

            CapaSetting = config[1].Split(',');
            string port = CapaSetting[0];
            // Convert.ToInt16 throws on text that is not a number, and nothing here catches it.
            NumofMach = Convert.ToInt16(CapaSetting[1]);
            // The poll starts with the first listed ID, which matches MachineIndex 1.
            SlaveNum = Convert.ToInt16(CapaSetting[2]);
            // Controls stay disabled until the poll pass finishes and timer1 turns them back on.
            button6.Enabled = false;
            button2.Enabled = false;
            button1.Enabled = false;
            panel1.Enabled = false;
            comboBox9.Enabled = false;
            // A reload keeps the rows built on the first load and only resets progress, so the row
            // count stays as first read.
            if (Reload == false)
            {
                CapacityCon = new CapacityContent[NumofMach];
                progressCounter = 0;
                for (int i = 0; i < NumofMach; i++)
                {
                    CapacityCon[i] = new CapacityContent();
                    CapacityCon[i].init();
                    CapacityCon[i].Index = i;
                    // The row raises this event to request a single write. WriteCommand records
                    // the target and starts WriteTimer.
                    CapacityCon[i].WriteCommand += new SolarEasySettingTool.WriteButton(WriteCommand);
                    // Each row sits 54 pixels below the previous one, and its controls share that
                    // offset.
                    CapacityCon[i].pictureBox1.Location = new System.Drawing.Point(31, 34 + 54 * i);
                    // Every row starts with the CRIMSON image until a poll reply passes the CRC
                    // check.
                    CapacityCon[i].pictureBox1.Image = global::SolarEasySettingTool.Properties.Resources.CRIMSON;
                    panel1.Controls.Add(CapacityCon[i].pictureBox1);
                    CapacityCon[i].label6.Location = new System.Drawing.Point(116, 38 + 54 * i);
                    // Field i+2 holds unit i's slave ID. The label text is also what gets parsed
                    // back as the ID when writing.
                    CapacityCon[i].label6.Text = CapaSetting[i + 2];
                    panel1.Controls.Add(CapacityCon[i].label6);
                    CapacityCon[i].label10.Location = new System.Drawing.Point(201, 38 + 54 * i);
                    panel1.Controls.Add(CapacityCon[i].label10);
                    CapacityCon[i].comboBox1.Location = new System.Drawing.Point(309, 43 + 54 * i);
                    // Index 10 is the "0%" entry, the same default as the all-units box.
                    CapacityCon[i].comboBox1.SelectedIndex = 10;
                    panel1.Controls.Add(CapacityCon[i].comboBox1);
                    CapacityCon[i].button2.Location = new System.Drawing.Point(393, 41 + 54 * i);
                    panel1.Controls.Add(CapacityCon[i].button2);
                    // These let any row lock or unlock the buttons on every row and the top
                    // buttons at once.
                    CapacityCon[i].ButtonEnable += new CapacityContent.Button2Enable(CapacityContentButton2Enable);
                    CapacityCon[i].ButtonDisEnable += new CapacityContent.Button2DisEnable(CapacityContentButton2DisEnable);
                    CapacityCon[i].label14.Location = new System.Drawing.Point(479, 38 + 54 * i);
                    CapacityCon[i].label14.Text = "";
                    panel1.Controls.Add(CapacityCon[i].label14);
                }
            }
            else
            {
                progressBar1.Value = 0;
                progressCounter = 0;
            }
            // The previous link is closed before a new one is opened on the same port.
            if (ConnectObj != null)
            {
                // On the first load ConnectObj is still null, so there is nothing to close.
                ConnectObj.DisConnect();
            }
            ConnectObj = new ConnectClass();
            // Only the port comes from the config. The second argument is fixed in code.
            ConnectObj.SetDevice(port, 9600);
            // Resetting MainStep makes the first tick send a request rather than read a stale
            // reply.
            MainStep = 0;
            Maintimer.Enabled = true;
        }
        /// <summary>
        /// Handlers raised by the row controls to lock or unlock every row button together with the
        /// top buttons.
        /// </summary>
        private void CapacityContentButton2Enable()
        {
            // This touches only the buttons. The panel and the all-units combo box keep their
            // state.
            for (int i = 0; i < CapacityCon.Length; i++)
            {
                CapacityCon[i].button2.Enabled = true;
            }
            button1.Enabled = true;
            button6.Enabled = true;
            button2.Enabled = true;
        }
        private void CapacityContentButton2DisEnable()
        {
            button1.Enabled = false;
            button6.Enabled = false;
            button2.Enabled = false;
            for (int i = 0; i < CapacityCon.Length; i++)
            {
                CapacityCon[i].button2.Enabled = false;
            }
        }
        /// <summary>
        /// Single-row write request from a row's button. It locks all buttons until WriteTimer_Tick
        /// finishes the four steps.
        /// </summary>
        private void WriteCommand(int Index,string Slave,int Percent)
        {
            // These values drive every step of WriteTimer_Tick, because AllCapa is cleared below
            // and the snapshot is not consulted.
            WriteIndex = Index;
            WriteSlave = Slave;
            WritePercent = Percent;
            button1.Enabled=false;
            button6.Enabled = false;
            button2.Enabled = false;
            for (int i = 0; i < CapacityCon.Length; i++)
            {
                CapacityCon[i].button2.Enabled = false;
            }
            
            AllCapa = false;
            // WriteTimer starts at whatever CapaStep holds. A finished cycle always leaves it at
            // 1.
            WriteTimer.Enabled = true;

        }
        /// <summary>
        /// Each write takes four ticks, 600 ms apart. Step 1 sends the write, step 2 collects its
        /// reply without inspecting it, step 3 sends a read of the same register, and step 4 shows
        /// that read-back. The displayed value is therefore what the unit reports, not what was
        /// requested.
        /// </summary>
        private void WriteTimer_Tick(object sender, EventArgs e)
        {
            bool IsDisConDevice = false;
            bool WriteComplete = false;
            // In batch mode every tick reloads the target from the snapshot, including the ticks
            // of steps 2 to 4, so all four steps use the same row's values.
            if (AllCapa == true)
            {
                // In all-units mode the target comes from the snapshot built by button1_Click.
                // This overwrites the WriteIndex that was incremented on the previous pass.
                WriteIndex = Convert.ToInt16(CapaUnitsInfo[CapaIndex, 0]);
                WriteSlave = CapaUnitsInfo[CapaIndex, 1];
                // Rows that were already disconnected when Send was pressed are skipped in a
                // single tick, and the operator is told once all rows are done.
                if (CapaUnitsInfo[CapaIndex, 2] != "Disconnected")
                {
                    WritePercent = Convert.ToInt16(CapaUnitsInfo[CapaIndex, 2]);
                    IsDisConDevice = false;
                }
                else
                {
                    IsDisConDevice = true;
                    HaveDisconnect = true;
                }
            }
            // A row marked disconnected in the snapshot is never sent a frame.
            if (IsDisConDevice == false)
            {
                switch (CapaStep)
                {
                    case 1:
                        button1.Enabled = false;
                        button6.Enabled = false;
                        button2.Enabled = false;
                        for (int i = 0; i < CapacityCon.Length; i++)
                        {
                            CapacityCon[i].button2.Enabled = false;
                        }
                        // The slave ID is parsed back from the row's label text. MakeSendByte
                        // needs it to fit in one byte.
                        byte[] message = MakeSendByte(false, Convert.ToInt16(WriteSlave), WritePercent);
                        ConnectObj.SetCommand(message);
                        CapacityCon[WriteIndex].label14.ForeColor = Color.Red;
                        CapacityCon[WriteIndex].label14.Text = "Transmitting";
                        // Refresh repaints the status label at once, before the tick returns.
                        CapacityCon[WriteIndex].label14.Refresh();
                        CapaStep = 2;
                        break;
                    case 2:
                        // The reply to the write is read and dropped. Only the read-back in step 4
                        // decides what the row shows.
                        ConnectObj.GetReceive();
                        CapaStep = 3;
                        break;
                    case 3:
                        // This is the same one-register read frame that the poll uses, so the row
                        // shows the unit's own value.
                        byte[] message2 = MakeSendByte(true, Convert.ToInt16(WriteSlave), 0);
                        ConnectObj.SetCommand(message2);
                        CapaStep = 4;
                        break;
                    case 4:
                        byte[] receive2 = ConnectObj.GetReceive();
                        // No reply at all is shown the same way as a failed CRC: red status and
                        // the "Disconnected" text.
                        if (receive2 == null || receive2.Length == 0)
                        {
                            CapacityCon[WriteIndex].label14.ForeColor = Color.Red;
                            CapacityCon[WriteIndex].pictureBox1.Image = global::SolarEasySettingTool.Properties.Resources.CRIMSON;
                            CapacityCon[WriteIndex].label10.Text = "Disconnected";
                            CapacityCon[WriteIndex].label10.ForeColor = Color.Red;
                            CapacityCon[WriteIndex].label14.Text = "";
                        }
                        else
                        {
                            bool isvalid = CheckCRC(receive2);
                            if (isvalid == true)
                            {
                                CapacityCon[WriteIndex].label14.ForeColor = Color.Blue;
                                CapacityCon[WriteIndex].pictureBox1.Image = global::SolarEasySettingTool.Properties.Resources.GREEN;
                                CapacityCon[WriteIndex].label14.Text = "";
                                CapacityCon[WriteIndex].label10.ForeColor = Color.Blue;
                                // The register value is big-endian in bytes 3 and 4 of the read
                                // reply. For example, 0x00, 0x5F shows as "95%".
                                CapacityCon[WriteIndex].label10.Text = Convert.ToInt16(receive2[3] * 256 + receive2[4]).ToString() + "%";
                            }
                            else
                            {
                                CapacityCon[WriteIndex].label14.ForeColor = Color.Red;
                                CapacityCon[WriteIndex].pictureBox1.Image = global::SolarEasySettingTool.Properties.Resources.CRIMSON;
                                CapacityCon[WriteIndex].label10.Text = "Disconnected";
                                CapacityCon[WriteIndex].label10.ForeColor = Color.Red;
                                CapacityCon[WriteIndex].label14.Text = "";
                            }
                        }

                        // The buttons are re-enabled after every unit, even in the middle of a
                        // batch. In batch mode the next unit's step 1 disables them again.
                        button1.Enabled = true;
                        button6.Enabled = true;
                        button2.Enabled = true;
                        for (int i = 0; i < CapacityCon.Length; i++)
                        {
                            CapacityCon[i].button2.Enabled = true;
                        }
                        // Resetting to 1 lets the next unit, or the next single write, start with
                        // a send.
                        CapaStep = 1;
                        if (AllCapa == false)
                        {
                            WriteTimer.Enabled = false;
                        }
                        else
                        {
                            // WriteIndex is advanced too, but the next batch tick overwrites it
                            // from the snapshot.
                            CapaIndex++;
                            WriteIndex++;
                            // The batch ends after the last row of the snapshot, whether or not it
                            // was written.
                            if (CapaIndex == CapacityCon.Length)
                            {
                                WriteComplete = true;
                                WriteTimer.Enabled = false;
                            }
                            else
                            {
                                // The timer stays on so the next tick starts step 1 for the next
                                // snapshot row.
                                WriteTimer.Enabled = true;
                            }
                        }
                        break;
                }
            }
            else
            {
                if (AllCapa == false)
                {
                    WriteTimer.Enabled = false;
                }
                else
                {
                    // A skipped row uses the same end test as a written row. For example, with
                    // three rows CapaIndex goes 0, 1, 2, and the third advance reaches 3 and ends
                    // the batch.
                    CapaIndex++;
                    WriteIndex++;
                    if (CapaIndex == CapacityCon.Length)
                    {
                        WriteComplete = true;
                        WriteTimer.Enabled = false;
                    }
                    else
                    {
                        WriteTimer.Enabled = true;
                    }
                }
            }
            // WriteComplete is set only when a batch passes its last row, so single writes never
            // show these notices.
            if (WriteComplete == true)
            {
                button1.Enabled = true;
                button6.Enabled = true;
                button2.Enabled = true;
                for (int i = 0; i < CapacityCon.Length; i++)
                {
                    CapacityCon[i].button2.Enabled = true;
                }
                if (ShowRange == true)
                {
                    MessageBox.Show("Limiting Capacity value between 0~100");
                    ShowRange = false;
                }
                if (HaveDisconnect == true)
                {
                    MessageBox.Show("There are some units disconnected.\n Please press Communication Reload to make connection.");
                    HaveDisconnect = false;
                }
            }
        }
        /// <summary>
        /// Polls one unit per pair of ticks, 800 ms apart. Tick 0 sends the read and tick 1 reads
        /// the reply, so the link has one tick to answer.
        /// </summary>
        private void Maintimer_Tick(object sender, EventArgs e)
        {
            switch (MainStep)
            {
                case 0:
                    // Polling always sends a read. The percentage argument is ignored for reads.
                    byte[] message = MakeSendByte(true, SlaveNum, 0);
                    ConnectObj.SetCommand(message);
                    MainStep = 1;
                    break;
                case 1:
                    byte[] receive = ConnectObj.GetReceive();
                    if (receive == null || receive.Length == 0)
                    {
                        // MachineIndex is 1-based, so unit 1 maps to row 0.
                        CapacityCon[MachineIndex - 1].pictureBox1.Image = global::SolarEasySettingTool.Properties.Resources.CRIMSON;
                        CapacityCon[MachineIndex - 1].label10.Text = "Disconnected";
                        CapacityCon[MachineIndex - 1].label10.TextAlign = ContentAlignment.MiddleCenter;
                        CapacityCon[MachineIndex - 1].label10.ForeColor = Color.Red;
                        // Clearing the status column removes any leftover write text such as
                        // "Transmitting".
                        CapacityCon[MachineIndex - 1].label14.Text = "";
                    }
                    else
                    {
                        // A reply that fails the CRC is shown as disconnected but is still counted
                        // for progress below.
                        bool isvalid = CheckCRC(receive);
                        if (isvalid == true)
                        {
                            CapacityCon[MachineIndex - 1].pictureBox1.Image = global::SolarEasySettingTool.Properties.Resources.GREEN;
                            CapacityCon[MachineIndex - 1].label10.ForeColor = Color.Blue;
                            // Same decoding as the write read-back: (receive[3] * 256 +
                            // receive[4]) percent.
                            CapacityCon[MachineIndex - 1].label10.Text = Convert.ToInt16(receive[3] * 256 + receive[4]).ToString() + "%";
                        }
                        else
                        {
                            CapacityCon[MachineIndex - 1].pictureBox1.Image = global::SolarEasySettingTool.Properties.Resources.CRIMSON;
                            CapacityCon[MachineIndex - 1].label10.Text = "Disconnected";
                            CapacityCon[MachineIndex - 1].label10.TextAlign = ContentAlignment.MiddleCenter;
                            CapacityCon[MachineIndex - 1].label10.ForeColor = Color.Red;
                        }
                    }
                    // The bar only advances during a load pass. Once it reaches 100, later passes
                    // leave it alone until a reload resets it.
                    if (progressBar1.Value < 100)
                    {
                        progressCounter++;
                        // Each unit adds floor(100/N), which stays under 100 until the last
                        // unit forces exactly 100. For example, N=3 gives 33, 66, then 100.
                        if (progressCounter == NumofMach)
                        {
                            progressBar1.Value = 100;
                            // Hands off to timer1, which re-enables the controls about a second
                            // later.
                            timer1.Enabled = true;
                        }
                        else
                        {
                            progressBar1.Value += Convert.ToInt16(Math.Floor(100.0 / NumofMach));
                        }
                    }
                    // The next tick sends again, to the unit that NextMachine selects, unless
                    // NextMachine has stopped the timer after the last unit.
                    MainStep = 0;
                    NextMachine();
                    break;
            }
        }
        /// <summary>
        /// Recomputes the same CRC over all but the last two bytes and compares it with the
        /// received pair, which is read little-endian. Any exception, such as a reply shorter than
        /// two bytes, counts as invalid.
        /// </summary>
        private bool CheckCRC(byte[] checkmsg)
        {
            bool isvalid = false;
            try
            {
                // Values stay non-negative and within 16 bits, so "% 2" reads the low bit and "/
                // 2" is a right shift.
                long crcsrc, crc1, crc2;
                crc1 = checkmsg[checkmsg.Length - 2];
                crc2 = checkmsg[checkmsg.Length - 1];
                // Rebuilds the received CRC as high*256+low. For example, bytes 0x34, 0x12 give
                // 0x1234.
                crcsrc = crc2 * 256 + crc1;
                long CheckCrc = 65535;
                // This is the same register loop as AddCRC, run over the reply without its two CRC
                // bytes. For a reply of exactly two bytes the loop never runs, so the reply passes
                // only if both bytes are 0xFF.
                for (int x = 0; x < checkmsg.Length - 2; x++)
                {
                    CheckCrc = CheckCrc ^ checkmsg[x];
                    for (int i = 0; i < 8; i++)
                    {
                        if (CheckCrc % 2 != 0)
                        {
                            CheckCrc = CheckCrc / 2;
                            CheckCrc = CheckCrc ^ 40961;
                        }
                        else
                            CheckCrc = CheckCrc / 2;
                    }
                }
                // Any single changed byte in the body or the CRC makes this comparison fail.
                if (crcsrc == CheckCrc)
                    isvalid = true;
                else
                    isvalid = false;
            }
            catch
            {
                isvalid = false;
            }
            return isvalid;
        }
        /// <summary>
        /// Builds an 8-byte Modbus RTU frame: slave ID, function byte, register 0xCF16, two value
        /// bytes, then the CRC that AddCRC fills into the last two bytes. A read asks for one
        /// register; a write carries the percentage in the low value byte with the high byte fixed
        /// at zero.
        /// </summary>
        private byte[] MakeSendByte(bool Read, int SlaveID, int percentage)
        {
            byte[] message = null;
            if (Read == true)
            {
                // Bytes 4 and 5 of a read hold the register count, here 0x0001. Bytes 6 and 7 are
                // left at zero for AddCRC.
                message = new byte[8];
                message[0] = Convert.ToByte(SlaveID);
                message[1] = 0x03;
                message[2] = 0xCF;
                message[3] = 0x16;
                message[4] = 0x00;
                message[5] = 0x01;
            }
            else
            {
                message = new byte[8];
                message[0] = Convert.ToByte(SlaveID);
                // A write uses function byte 0x64 rather than the read's 0x03, on the same
                // register 0xCF16.
                message[1] = 0x64;
                message[2] = 0xCF;
                message[3] = 0x16;
                message[4] = 0x00;
                // Convert.ToByte throws for values outside 0..255. The all-units path clamps to
                // 0..100 before reaching here.
                message[5] = Convert.ToByte(percentage);
            }
            // AddCRC fills the last two slots in place and hands back the same array.
            message = AddCRC(message);
            return message;
        }
        /// <summary>
        /// Modbus CRC-16: start at 0xFFFF, then for each byte XOR it in and shift right eight
        /// times, XORing 0xA001 (40961) whenever the shifted-out bit is 1. The last two slots are
        /// left out of the sum and then overwritten with the result.
        /// </summary>
        private byte[] AddCRC(byte[] CalCRC)
        {
            // The register starts at 0xFFFF and every step keeps it within 16 bits, so both bytes
            // written below fit in a byte.
            long CheckCrc = 65535;
            for (int x = 0; x < CalCRC.Length - 2; x++)
            {
                CheckCrc = CheckCrc ^ CalCRC[x];
                for (int i = 0; i < 8; i++)
                {
                    if (CheckCrc % 2 != 0)
                    {
                        CheckCrc = CheckCrc / 2;
                        CheckCrc = CheckCrc ^ 40961;
                    }
                    else
                        CheckCrc = CheckCrc / 2;
                }
            }

            // The low byte goes first, as Modbus RTU sends it. For example, a CRC of 0x1234 is
            // stored as 0x34, 0x12.
            CalCRC[CalCRC.Length - 2] = Convert.ToByte(CheckCrc % 256);
            // CheckCrc / 256 is the high byte. A result of 0x1234 puts 0x12 in the last slot.
            CalCRC[CalCRC.Length - 1] = Convert.ToByte(CheckCrc / 256);
            return CalCRC;
        }
        /// <summary>
        /// MachineIndex is 1-based, and unit k's slave ID is config field k+1. Polling stops after
        /// the last ID field and rewinds to the first, so one load pass visits each unit once.
        /// </summary>
        private void NextMachine()
        {
            // With a single unit there is nothing to advance to, so polling stops after the first
            // unit.
            if (Convert.ToInt16(CapaSetting[1]) == 1)
            {
                // With one unit MachineIndex stays at 1 and the same ID is kept for the next pass.
                Maintimer.Enabled = false;
                SlaveNum = Convert.ToInt16(CapaSetting[2]);
            }
            else
            {
                // For example, "COM3,3,5,7,9" has five fields, so the limit is 3. MachineIndex 2
                // polls field 3 (ID 7) and 3 polls field 4 (ID 9). Moving to 4 stops the timer and
                // rewinds to field 2 (ID 5).
                MachineIndex++;
                // The end is taken from the number of ID fields in the config, not from the unit
                // count in field 1.
                if (MachineIndex > CapaSetting.Length - 2)
                {
                    Maintimer.Enabled = false;
                    MachineIndex = 1;
                    SlaveNum = Convert.ToInt16(CapaSetting[MachineIndex + 1]);

                }
                else
                {
                    SlaveNum = Convert.ToInt16(CapaSetting[MachineIndex + 1]);
                }
            }
        }
        /// <summary>
        /// The form closes first, and its FormClosed handler drops the serial link before the
        /// settings form opens.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            // The new form is created and shown after Close returns. ConnectObj has already been
            // disconnected by then.
            Close();
            PV_Capacity_Adj_Setting settingForm = new PV_Capacity_Adj_Setting();
            settingForm.Show();
        }
        /// <summary>
        /// Snapshots every row's index, slave ID and new target, then lets WriteTimer walk the rows
        /// one at a time.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            AllCapa = true;
            CapaIndex = 0;
            button1.Enabled = false;
            button6.Enabled = false;
            button2.Enabled = false;
            // Fresh array, so column 2 stays null for every row whose value parses and is set only
            // by the catch below.
            CapaUnitsInfo = new string[CapacityCon.Length, 3];
            for (int i = 0; i < CapacityCon.Length; i++)
            {
                CapacityCon[i].button2.Enabled = false;
                CapaUnitsInfo[i, 0] = CapacityCon[i].Index.ToString();
                // The ID comes from the row label that ReadConfig filled from the config.
                CapaUnitsInfo[i, 1] = CapacityCon[i].label6.Text;
                // The offset is applied to the last value shown in the row, which is the unit's
                // read-back, not to the row's own combo box.
                int StrVal = 0;
                int sugVal = 0;
                try
                {
                    // Text that is not a number, such as "Disconnected" or an empty label, throws
                    // here and marks the row for skipping.
                    StrVal = Convert.ToInt16(CapacityCon[i].label10.Text.Trim('%'));
                }
                catch
                {
                    CapaUnitsInfo[i, 2] = "Disconnected";
                }
                // A parsed row still has null in column 2, so this test is true only for rows
                // whose text parsed.
                if (CapaUnitsInfo[i, 2] != "Disconnected")
                {
                    // The offset is 10 minus the selected index, matching the list from "+10%"
                    // down to "-10%". For example, index 3 with 60% gives 67%.
                    switch (comboBox9.SelectedIndex)
                    {
                        case 0:
                            sugVal = StrVal + 10;
                            break;
                        case 1:
                            sugVal = StrVal + 9;
                            break;
                        case 2:
                            sugVal = StrVal + 8;
                            break;
                        case 3:
                            sugVal = StrVal + 7;
                            break;
                        case 4:
                            sugVal = StrVal + 6;
                            break;
                        case 5:
                            sugVal = StrVal + 5;
                            break;
                        case 6:
                            sugVal = StrVal + 4;
                            break;
                        case 7:
                            sugVal = StrVal + 3;
                            break;
                        case 8:
                            sugVal = StrVal + 2;
                            break;
                        case 9:
                            sugVal = StrVal + 1;
                            break;
                        case 10:
                            sugVal = StrVal + 0;
                            break;
                        case 11:
                            sugVal = StrVal - 1;
                            break;
                        case 12:
                            sugVal = StrVal - 2;
                            break;
                        case 13:
                            sugVal = StrVal - 3;
                            break;
                        case 14:
                            sugVal = StrVal - 4;
                            break;
                        case 15:
                            sugVal = StrVal - 5;
                            break;
                        case 16:
                            sugVal = StrVal - 6;
                            break;
                        case 17:
                            sugVal = StrVal - 7;
                            break;
                        case 18:
                            sugVal = StrVal - 8;
                            break;
                        case 19:
                            sugVal = StrVal - 9;
                            break;
                        case 20:
                            sugVal = StrVal - 10;
                            break;
                    }
                    // Targets are clamped to 0..100, and a single notice is shown at the end of
                    // the batch.
                    if (sugVal > 100 || sugVal < 0)
                    {
                        if (sugVal > 100)
                        {
                            sugVal = 100;
                        }
                        if (sugVal < 0)
                        {
                            sugVal = 0;
                        }
                        ShowRange = true;
                    }
                    // The clamped target is stored as text, and WriteTimer_Tick parses it back
                    // when it reaches the row.
                    CapaUnitsInfo[i, 2] = sugVal.ToString();
                }
            }
            // WriteTimer starts at row 0 with CapaStep at 1, left there by the last finished
            // write.
            WriteTimer.Enabled = true;
        }
        private void PV_Capacity_Adjustment_Tool_FormClosing(object sender, FormClosingEventArgs e)
        {
           
        }

        /// <summary>
        /// This releases the serial link whenever the form closes, including the close done by
        /// button6_Click.
        /// </summary>
        private void PV_Capacity_Adjustment_Tool_FormClosed(object sender, FormClosedEventArgs e)
        {
            ConnectObj.DisConnect();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The rows built at startup are reused, and only the link, the progress and the poll
            // are restarted.
            ReadConfig(true);
        }

        /// <summary>
        /// One-shot timer: it disables itself before the modal message box so it cannot tick again
        /// while the box is open.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            MessageBox.Show("Load OK!");
            // This restores every control that ReadConfig disabled, including the panel and the
            // all-units combo box.
            button6.Enabled = true;
            button2.Enabled = true;
            button1.Enabled = true;
            panel1.Enabled = true;
            comboBox9.Enabled = true;
        }

    }
}
