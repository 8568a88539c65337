namespace GaldaRex.Hardware.DeviceFunctions.SimulationControls
{
    partial class ReceiptPrinterSimControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReceiptPrinterSimControl));
            this.listBoxReceiptLines = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonReceiptPrinterFinished = new System.Windows.Forms.Button();
            this.comboBoxPrintResult = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelNumberOfReceiptColumns = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listBoxReceiptLines
            // 
            this.listBoxReceiptLines.Font = new System.Drawing.Font("Consolas", 16F);
            this.listBoxReceiptLines.FormattingEnabled = true;
            this.listBoxReceiptLines.ItemHeight = 24;
            this.listBoxReceiptLines.Location = new System.Drawing.Point(12, 24);
            this.listBoxReceiptLines.Name = "listBoxReceiptLines";
            this.listBoxReceiptLines.Size = new System.Drawing.Size(610, 652);
            this.listBoxReceiptLines.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Receipt lines";
            // 
            // buttonReceiptPrinterFinished
            // 
            this.buttonReceiptPrinterFinished.Location = new System.Drawing.Point(543, 681);
            this.buttonReceiptPrinterFinished.Name = "buttonReceiptPrinterFinished";
            this.buttonReceiptPrinterFinished.Size = new System.Drawing.Size(75, 23);
            this.buttonReceiptPrinterFinished.TabIndex = 2;
            this.buttonReceiptPrinterFinished.Text = "Finished";
            this.buttonReceiptPrinterFinished.UseVisualStyleBackColor = true;
            this.buttonReceiptPrinterFinished.Click += new System.EventHandler(this.buttonReceiptPrinterFinished_Click);
            // 
            // comboBoxPrintResult
            // 
            this.comboBoxPrintResult.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPrintResult.FormattingEnabled = true;
            this.comboBoxPrintResult.Location = new System.Drawing.Point(420, 681);
            this.comboBoxPrintResult.Name = "comboBoxPrintResult";
            this.comboBoxPrintResult.Size = new System.Drawing.Size(117, 21);
            this.comboBoxPrintResult.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(358, 684);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Print result";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 683);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(98, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Number of columns";
            // 
            // labelNumberOfReceiptColumns
            // 
            this.labelNumberOfReceiptColumns.AutoSize = true;
            this.labelNumberOfReceiptColumns.Location = new System.Drawing.Point(112, 683);
            this.labelNumberOfReceiptColumns.Name = "labelNumberOfReceiptColumns";
            this.labelNumberOfReceiptColumns.Size = new System.Drawing.Size(53, 13);
            this.labelNumberOfReceiptColumns.TabIndex = 6;
            this.labelNumberOfReceiptColumns.Text = "Unknown";
            // 
            // ReceiptPrinterSimControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 714);
            this.Controls.Add(this.labelNumberOfReceiptColumns);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxPrintResult);
            this.Controls.Add(this.buttonReceiptPrinterFinished);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBoxReceiptLines);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ReceiptPrinterSimControl";
            this.ShowInTaskbar = false;
            this.Text = "Receipt printer simulation";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox listBoxReceiptLines;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonReceiptPrinterFinished;
        private System.Windows.Forms.ComboBox comboBoxPrintResult;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelNumberOfReceiptColumns;
    }
}
