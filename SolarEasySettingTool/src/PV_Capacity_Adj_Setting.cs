/*
 * Form that edits the communication line of Setting.con, laid out as port, unit count, then one ID
 * per unit. Load splits that line between the port box and a comma-joined ID box. Save checks each
 * ID, recomputes the count and rewrites only that line before the file is written back whole.
 */
namespace SolarEasySettingTool
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// "Communication Setting": edits the second line of Setting.con (port, unit count, one slave ID
    /// per unit). Closing it opens the PV Generation Management Tool again.
    /// </summary>
    public class PV_Capacity_Adj_Setting : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private TextBox textBox1;
        private TextBox textBox2;
        private Button button1;

        public PV_Capacity_Adj_Setting()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            textBox1 = new System.Windows.Forms.TextBox();
            textBox2 = new System.Windows.Forms.TextBox();
            button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            label1.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label1.Location = new System.Drawing.Point(12, 12);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(110, 23);
            label1.TabIndex = 0;
            label1.Text = "Com Port :";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // textBox1
            //
            textBox1.Location = new System.Drawing.Point(128, 12);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(150, 22);
            textBox1.TabIndex = 1;
            //
            // label2
            //
            label2.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            label2.Location = new System.Drawing.Point(12, 44);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(110, 23);
            label2.TabIndex = 2;
            label2.Text = "ID Address :";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // textBox2
            //
            textBox2.Location = new System.Drawing.Point(128, 44);
            textBox2.Name = "textBox2";
            textBox2.Size = new System.Drawing.Size(150, 22);
            textBox2.TabIndex = 3;
            //
            // button1
            //
            button1.Location = new System.Drawing.Point(203, 76);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 4;
            button1.Text = "Save";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(this.button1_Click);
            //
            // PV_Capacity_Adj_Setting
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 111);
            this.Controls.Add(label1);
            this.Controls.Add(textBox1);
            this.Controls.Add(label2);
            this.Controls.Add(textBox2);
            this.Controls.Add(button1);
            this.MaximizeBox = false;
            this.Name = "PV_Capacity_Adj_Setting";
            this.Text = "Communication Setting";
            this.Load += new System.EventHandler(this.PV_Capacity_Adj_Setting_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PV_Capacity_Adj_Setting_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The slave IDs are shown comma-separated, as they stand after the unit count.
        /// </summary>
        private void PV_Capacity_Adj_Setting_Load(object sender, EventArgs e)
        {
            // Example: "COM3,2,1,5" shows COM3 and 1,5. The file needs a second line with at least
            // two fields, or this line or the Join below throws.
            string[] CapaSetting = File.ReadAllLines(Application.StartupPath + "\\Setting.con")[1].Split(',');
            textBox1.Text = CapaSetting[0];
            textBox2.Text = String.Join(",", CapaSetting, 2, CapaSetting.Length - 2);
        }

        /// <summary>
        /// Writes the second line back with the unit count taken from the IDs; every other line is
        /// kept. An ID that is not a number is refused and nothing is written.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string filename = Application.StartupPath + "\\Setting.con";
            string[] config = File.ReadAllLines(filename);
            string[] ids = textBox2.Text.Split(',');
            // IDs are trimmed in place, so "1, 5" is saved as 1,5. An empty entry, such as one
            // left by a trailing comma, fails Convert.ToInt16 and is refused.
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = ids[i].Trim();
                try
                {
                    Convert.ToInt16(ids[i]);
                }
                catch
                {
                    MessageBox.Show("ID Address must be a number.");
                    return;
                }
            }
            // The count is always ids.Length, whatever the file held before: port " COM3 " with
            // IDs 1,5 becomes COM3,2,1,5.
            config[1] = textBox1.Text.Trim() + "," + ids.Length + "," + String.Join(",", ids);
            File.WriteAllLines(filename, config);
            MessageBox.Show("Save OK!");
        }

        private void PV_Capacity_Adj_Setting_FormClosed(object sender, FormClosedEventArgs e)
        {
            PV_Capacity_Adjustment_Tool tool = new PV_Capacity_Adjustment_Tool();
            tool.Show();
        }
    }
}
