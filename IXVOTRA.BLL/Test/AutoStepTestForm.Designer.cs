namespace IXVOTRA.BLL.Test
{
    partial class AutoStepTestForm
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
            this.btnStart = new System.Windows.Forms.Button();
            this.btnPause = new System.Windows.Forms.Button();
            this.btnNextPoint = new System.Windows.Forms.Button();
            this.btnPrevPoint = new System.Windows.Forms.Button();
            this.lblInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(572, 344);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(131, 50);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnPause
            // 
            this.btnPause.Location = new System.Drawing.Point(435, 344);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(131, 50);
            this.btnPause.TabIndex = 0;
            this.btnPause.Text = "Pause";
            this.btnPause.UseVisualStyleBackColor = true;
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // btnNextPoint
            // 
            this.btnNextPoint.Location = new System.Drawing.Point(298, 344);
            this.btnNextPoint.Name = "btnNextPoint";
            this.btnNextPoint.Size = new System.Drawing.Size(131, 50);
            this.btnNextPoint.TabIndex = 0;
            this.btnNextPoint.Text = " Next Point";
            this.btnNextPoint.UseVisualStyleBackColor = true;
            this.btnNextPoint.Click += new System.EventHandler(this.btnNextPoint_Click);
            // 
            // btnPrevPoint
            // 
            this.btnPrevPoint.Location = new System.Drawing.Point(145, 344);
            this.btnPrevPoint.Name = "btnPrevPoint";
            this.btnPrevPoint.Size = new System.Drawing.Size(131, 50);
            this.btnPrevPoint.TabIndex = 0;
            this.btnPrevPoint.Text = "Prev Point";
            this.btnPrevPoint.UseVisualStyleBackColor = true;
            this.btnPrevPoint.Click += new System.EventHandler(this.btnPrevPoint_Click);
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblInfo.Location = new System.Drawing.Point(158, 30);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(315, 21);
            this.lblInfo.TabIndex = 1;
            this.lblInfo.Text = "Point={}; Process ={}; index ={}, Circle={}";
            // 
            // AutoStepTestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnPrevPoint);
            this.Controls.Add(this.btnNextPoint);
            this.Controls.Add(this.btnPause);
            this.Controls.Add(this.btnStart);
            this.Name = "AutoStepTestForm";
            this.Text = "AutoStepTestForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnPause;
        private System.Windows.Forms.Button btnNextPoint;
        private System.Windows.Forms.Button btnPrevPoint;
        private System.Windows.Forms.Label lblInfo;
    }
}
