namespace RenriBex
{
    partial class AlertPanel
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
            this.alertLabel1 = new RenriBex.AlertLabel();
            this.SuspendLayout();
            // 
            // alertLabel1
            // 
            this.alertLabel1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.alertLabel1.AutoEllipsis = true;
            this.alertLabel1.CustomBorderColor = System.Drawing.Color.Black;
            this.alertLabel1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.alertLabel1.Icon = LorvoniaIcon.LorvoniaIconEnum.none;
            this.alertLabel1.Location = new System.Drawing.Point(5, 5);
            this.alertLabel1.Name = "alertLabel1";
            this.alertLabel1.Padding = new System.Windows.Forms.Padding(5);
            this.alertLabel1.Size = new System.Drawing.Size(290, 50);
            this.alertLabel1.TabIndex = 0;
            this.alertLabel1.Text = "alertLabel1";
            this.alertLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // AlertPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.alertLabel1);
            this.Name = "AlertPanel";
            this.Size = new System.Drawing.Size(300, 60);
            this.ResumeLayout(false);
        }

        private AlertLabel alertLabel1;
    }
}
