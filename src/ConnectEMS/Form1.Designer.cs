namespace ConnectEMS
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btnRevoke = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textEID = new System.Windows.Forms.TextBox();
            this.textCustomerID = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textURL = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textPort = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.btnActivate = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.textLockCode = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.MenuText;
            this.textBox1.ForeColor = System.Drawing.Color.Lime;
            this.textBox1.Location = new System.Drawing.Point(776, 4);
            this.textBox1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(862, 571);
            this.textBox1.TabIndex = 2;
            this.textBox1.Visible = false;
            // 
            // btnRevoke
            // 
            this.btnRevoke.Enabled = false;
            this.btnRevoke.Location = new System.Drawing.Point(64, 259);
            this.btnRevoke.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnRevoke.Name = "btnRevoke";
            this.btnRevoke.Size = new System.Drawing.Size(150, 86);
            this.btnRevoke.TabIndex = 3;
            this.btnRevoke.Text = "解除";
            this.btnRevoke.UseVisualStyleBackColor = true;
            this.btnRevoke.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(60, 47);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(145, 21);
            this.label1.TabIndex = 4;
            this.label1.Text = "Entitlement ID :";
            // 
            // textEID
            // 
            this.textEID.Location = new System.Drawing.Point(226, 42);
            this.textEID.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.textEID.MaxLength = 40;
            this.textEID.Name = "textEID";
            this.textEID.Size = new System.Drawing.Size(426, 28);
            this.textEID.TabIndex = 1;
            this.textEID.TextChanged += new System.EventHandler(this.textEID_TextChanged);
            // 
            // textCustomerID
            // 
            this.textCustomerID.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.textCustomerID.Location = new System.Drawing.Point(226, 108);
            this.textCustomerID.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.textCustomerID.MaxLength = 40;
            this.textCustomerID.Name = "textCustomerID";
            this.textCustomerID.Size = new System.Drawing.Size(426, 28);
            this.textCustomerID.TabIndex = 2;
            this.textCustomerID.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(60, 114);
            this.label2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(131, 21);
            this.label2.TabIndex = 6;
            this.label2.Text = "Customer ID :";
            // 
            // textURL
            // 
            this.textURL.Location = new System.Drawing.Point(838, 644);
            this.textURL.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.textURL.MaxLength = 80;
            this.textURL.Name = "textURL";
            this.textURL.Size = new System.Drawing.Size(695, 28);
            this.textURL.TabIndex = 9;
            this.textURL.Text = "https://vendor.sentinelcloud.example:443/ems/api/v5/";
            this.textURL.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(682, 656);
            this.label3.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(139, 21);
            this.label3.TabIndex = 8;
            this.label3.Text = "Sentinel EMS :";
            this.label3.Visible = false;
            // 
            // textPort
            // 
            this.textPort.Location = new System.Drawing.Point(763, 598);
            this.textPort.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.textPort.MaxLength = 40;
            this.textPort.Name = "textPort";
            this.textPort.Size = new System.Drawing.Size(61, 28);
            this.textPort.TabIndex = 11;
            this.textPort.Text = "443";
            this.textPort.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(693, 604);
            this.label4.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(58, 21);
            this.label4.TabIndex = 10;
            this.label4.Text = "Port :";
            this.label4.Visible = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 13);
            this.toolStripStatusLabel1.Visible = false;
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 382);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(2, 0, 26, 0);
            this.statusStrip1.Size = new System.Drawing.Size(722, 22);
            this.statusStrip1.TabIndex = 12;
            // 
            // btnActivate
            // 
            this.btnActivate.Enabled = false;
            this.btnActivate.Location = new System.Drawing.Point(284, 259);
            this.btnActivate.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(174, 86);
            this.btnActivate.TabIndex = 0;
            this.btnActivate.Text = "登録";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnRegist_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(504, 259);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(150, 86);
            this.button1.TabIndex = 5;
            this.button1.Text = "終了";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textLockCode
            // 
            this.textLockCode.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.textLockCode.Location = new System.Drawing.Point(226, 173);
            this.textLockCode.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.textLockCode.MaxLength = 40;
            this.textLockCode.Name = "textLockCode";
            this.textLockCode.Size = new System.Drawing.Size(426, 28);
            this.textLockCode.TabIndex = 13;
            this.textLockCode.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(60, 178);
            this.label5.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(109, 21);
            this.label5.TabIndex = 14;
            this.label5.Text = "LockCode :";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label6.Location = new System.Drawing.Point(64, 382);
            this.label6.Margin = new System.Windows.Forms.Padding(11, 0, 11, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(192, 21);
            this.label6.TabIndex = 20;
            this.label6.Text = "M-DrafLT 2025 LMT";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(722, 404);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.textLockCode);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.textPort);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textURL);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textCustomerID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textEID);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnRevoke);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.Text = "セキュリティメンテナンスツール（ネットワーク用）";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btnRevoke;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textEID;
        private System.Windows.Forms.TextBox textCustomerID;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textURL;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textPort;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textLockCode;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
    }
}
