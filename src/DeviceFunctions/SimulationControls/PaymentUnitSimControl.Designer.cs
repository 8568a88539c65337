namespace GaldaRex.Hardware.DeviceFunctions.SimulationControls
{
    partial class PaymentUnitSimControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PaymentUnitSimControl));
            this.label1 = new System.Windows.Forms.Label();
            this.labelAmount = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelPaymentReference = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxPaymentResult = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxPaymentMethod = new System.Windows.Forms.ComboBox();
            this.buttonPaymentFinished = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Amount";
            // 
            // labelAmount
            // 
            this.labelAmount.AutoSize = true;
            this.labelAmount.Location = new System.Drawing.Point(90, 12);
            this.labelAmount.Name = "labelAmount";
            this.labelAmount.Size = new System.Drawing.Size(28, 13);
            this.labelAmount.TabIndex = 1;
            this.labelAmount.Text = "0.00";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Reference";
            // 
            // labelPaymentReference
            // 
            this.labelPaymentReference.AutoSize = true;
            this.labelPaymentReference.Location = new System.Drawing.Point(90, 36);
            this.labelPaymentReference.Name = "labelPaymentReference";
            this.labelPaymentReference.Size = new System.Drawing.Size(0, 13);
            this.labelPaymentReference.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 63);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(37, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Result";
            // 
            // comboBoxPaymentResult
            // 
            this.comboBoxPaymentResult.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPaymentResult.FormattingEnabled = true;
            this.comboBoxPaymentResult.Location = new System.Drawing.Point(90, 60);
            this.comboBoxPaymentResult.Name = "comboBoxPaymentResult";
            this.comboBoxPaymentResult.Size = new System.Drawing.Size(172, 21);
            this.comboBoxPaymentResult.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 90);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Method";
            // 
            // comboBoxPaymentMethod
            // 
            this.comboBoxPaymentMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPaymentMethod.FormattingEnabled = true;
            this.comboBoxPaymentMethod.Location = new System.Drawing.Point(90, 87);
            this.comboBoxPaymentMethod.Name = "comboBoxPaymentMethod";
            this.comboBoxPaymentMethod.Size = new System.Drawing.Size(172, 21);
            this.comboBoxPaymentMethod.TabIndex = 7;
            // 
            // buttonPaymentFinished
            // 
            this.buttonPaymentFinished.Location = new System.Drawing.Point(187, 114);
            this.buttonPaymentFinished.Name = "buttonPaymentFinished";
            this.buttonPaymentFinished.Size = new System.Drawing.Size(75, 23);
            this.buttonPaymentFinished.TabIndex = 8;
            this.buttonPaymentFinished.Text = "Finished";
            this.buttonPaymentFinished.UseVisualStyleBackColor = true;
            this.buttonPaymentFinished.Click += new System.EventHandler(this.buttonPaymentFinished_Click);
            // 
            // PaymentUnitSimControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(274, 149);
            this.Controls.Add(this.buttonPaymentFinished);
            this.Controls.Add(this.comboBoxPaymentMethod);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBoxPaymentResult);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.labelPaymentReference);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labelAmount);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PaymentUnitSimControl";
            this.ShowInTaskbar = false;
            this.Text = "Payment unit simulation";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelAmount;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelPaymentReference;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxPaymentResult;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBoxPaymentMethod;
        private System.Windows.Forms.Button buttonPaymentFinished;
    }
}
