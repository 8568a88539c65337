namespace GaldaRex.Hardware.DeviceFunctions.Simulation.Controls
{
    partial class CashDrawerSimControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CashDrawerSimControl));
            this.buttonCashDrawerClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonCashDrawerClose
            // 
            this.buttonCashDrawerClose.Location = new System.Drawing.Point(12, 12);
            this.buttonCashDrawerClose.Name = "buttonCashDrawerClose";
            this.buttonCashDrawerClose.Size = new System.Drawing.Size(250, 48);
            this.buttonCashDrawerClose.TabIndex = 0;
            this.buttonCashDrawerClose.Text = "Close";
            this.buttonCashDrawerClose.UseVisualStyleBackColor = true;
            this.buttonCashDrawerClose.Click += new System.EventHandler(this.buttonCashDrawerClose_Click);
            // 
            // CashDrawerSimControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(274, 77);
            this.Controls.Add(this.buttonCashDrawerClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CashDrawerSimControl";
            this.ShowInTaskbar = false;
            this.Text = "Cash drawer simulation";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button buttonCashDrawerClose;
    }
}
