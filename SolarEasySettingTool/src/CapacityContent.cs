/*
 * Builds the controls of one capacity row and turns a Send click into a write request. init
 * creates and styles the six controls without giving them positions, and wires the click; the
 * hosting form places them and fills the status, slave and capacity labels. On Send the row
 * disables the buttons through ButtonDisEnable, works out the new percentage from label10 and the
 * combo offset, and raises WriteCommand with its Index and label6's text. When label10 does not
 * parse, it raises ButtonEnable instead.
 */
namespace SolarEasySettingTool
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Receives the row's Index, the slave text from label6 and a percentage already clamped to
    /// 0..100.
    /// </summary>
    public delegate void WriteButton(int Index, string Slave, int Percent);

    /// <summary>
    /// One row of the PV tool: status light, slave ID, limiting capacity, offset, Send and status.
    /// The form places the controls and listens to the events.
    /// </summary>
    public class CapacityContent
    {
        public delegate void Button2Enable();
        public delegate void Button2DisEnable();

        /// <summary>
        /// All three events are raised without a null check in button2_Click, so the form must
        /// subscribe to each before the first click.
        /// </summary>
        public event WriteButton WriteCommand;
        public event Button2Enable ButtonEnable;
        public event Button2DisEnable ButtonDisEnable;

        /// <summary>
        /// Identifies the row to the WriteCommand handler; it stays 0 unless the form sets it.
        /// </summary>
        public int Index = 0;
        public PictureBox pictureBox1;
        public Label label6;
        public Label label10;
        public ComboBox comboBox1;
        public Button button2;
        public Label label14;

        public void init()
        {
            pictureBox1 = new System.Windows.Forms.PictureBox();
            label6 = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            comboBox1 = new System.Windows.Forms.ComboBox();
            button2 = new System.Windows.Forms.Button();
            label14 = new System.Windows.Forms.Label();
            //
            // pictureBox1
            //
            pictureBox1.Size = new System.Drawing.Size(20, 20);
            pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            pictureBox1.TabStop = false;
            //
            // label6
            //
            label6.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label6.Size = new System.Drawing.Size(50, 28);
            label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // label10
            //
            label10.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label10.Size = new System.Drawing.Size(95, 28);
            label10.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // comboBox1
            //
            comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBox1.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            comboBox1.FormattingEnabled = true;
            // Index i stands for an offset of 10 - i: index 0 is +10%, index 10 is 0% and index 20
            // is -10%.
            comboBox1.Items.AddRange(new object[] {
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
            comboBox1.Size = new System.Drawing.Size(75, 20);
            //
            // button2
            //
            button2.Font = new System.Drawing.Font("新細明體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            button2.Size = new System.Drawing.Size(75, 23);
            button2.Text = "Send";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new System.EventHandler(this.button2_Click);
            //
            // label14
            //
            label14.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label14.Size = new System.Drawing.Size(85, 28);
            label14.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// The new target is the shown capacity plus the selected offset (10 minus the index, as in
        /// the form's all-units Send), clamped to 0..100. A row that shows no number has nothing to
        /// add to, so the buttons are given back and nothing is sent.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            ButtonDisEnable();
            int Percent = 0;
            try
            {
                // Example: label10 showing "85%" with index 3 gives 85 + 10 - 3 = 92. A non-number
                // or a value outside the Int16 range throws and lands in the catch.
                Percent = Convert.ToInt16(label10.Text.Trim('%')) + 10 - comboBox1.SelectedIndex;
            }
            catch
            {
                ButtonEnable();
                return;
            }
            // Clamping: 95% with +10% gives 105, which is sent as 100; 3% with -10% gives -7,
            // which is sent as 0. This path does not call ButtonEnable.
            WriteCommand(Index, label6.Text, Math.Max(0, Math.Min(100, Percent)));
        }
    }
}
