namespace IXVOTRA.BLL.Liquid
{
    partial class LiquidControllerMainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            btnDebug = new Button();
            dgvData = new DataGridView();
            btnVent = new Button();
            btnMeasure = new Button();
            btnControl = new Button();
            btnTarget = new Button();
            lblVersions = new Label();
            btnAutoStepTest = new Button();
            btnFrontDoorInfo = new Button();
            btnFan = new Button();
            btnExternalInterfaces = new Button();
            txtFanRatio = new TextBox();
            txtTarget = new TextBox();
            chbUpdate = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)dgvData).BeginInit();
            SuspendLayout();
            // 
            // btnDebug
            // 
            btnDebug.Location = new Point(627, 275);
            btnDebug.Name = "btnDebug";
            btnDebug.Size = new Size(152, 55);
            btnDebug.TabIndex = 1;
            btnDebug.Text = "Debug";
            btnDebug.UseVisualStyleBackColor = true;
            btnDebug.Click += btnDebug_Click;
            // 
            // dgvData
            // 
            dgvData.AllowUserToAddRows = false;
            dgvData.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
            dgvData.BorderStyle = BorderStyle.None;
            dgvData.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dgvData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvData.Location = new Point(3, 4);
            dgvData.Name = "dgvData";
            dgvData.ReadOnly = true;
            dgvData.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            dgvData.RowTemplate.Height = 25;
            dgvData.Size = new Size(580, 653);
            dgvData.TabIndex = 2;
            // 
            // btnVent
            // 
            btnVent.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Bold, GraphicsUnit.Point);
            btnVent.Location = new Point(627, 77);
            btnVent.Name = "btnVent";
            btnVent.Size = new Size(127, 57);
            btnVent.TabIndex = 3;
            btnVent.Text = "Vent";
            btnVent.UseVisualStyleBackColor = true;
            btnVent.Click += btnVent_Click;
            // 
            // btnMeasure
            // 
            btnMeasure.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Bold, GraphicsUnit.Point);
            btnMeasure.Location = new Point(774, 77);
            btnMeasure.Name = "btnMeasure";
            btnMeasure.Size = new Size(127, 57);
            btnMeasure.TabIndex = 3;
            btnMeasure.Text = "Measure";
            btnMeasure.UseVisualStyleBackColor = true;
            btnMeasure.Click += btnMeasure_Click;
            // 
            // btnControl
            // 
            btnControl.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Bold, GraphicsUnit.Point);
            btnControl.Location = new Point(916, 77);
            btnControl.Name = "btnControl";
            btnControl.Size = new Size(127, 57);
            btnControl.TabIndex = 3;
            btnControl.Text = "Control";
            btnControl.UseVisualStyleBackColor = true;
            btnControl.Click += btnControl_Click;
            // 
            // btnTarget
            // 
            btnTarget.Font = new Font("Microsoft YaHei UI", 10.5F, FontStyle.Bold, GraphicsUnit.Point);
            btnTarget.Location = new Point(627, 172);
            btnTarget.Name = "btnTarget";
            btnTarget.Size = new Size(150, 52);
            btnTarget.TabIndex = 4;
            btnTarget.Text = "Target:";
            btnTarget.UseVisualStyleBackColor = true;
            btnTarget.Click += btnTarget_Click;
            // 
            // lblVersions
            // 
            lblVersions.AutoSize = true;
            lblVersions.Font = new Font("Microsoft YaHei UI", 10.5F, FontStyle.Bold, GraphicsUnit.Point);
            lblVersions.Location = new Point(627, 9);
            lblVersions.Name = "lblVersions";
            lblVersions.Size = new Size(92, 19);
            lblVersions.TabIndex = 5;
            lblVersions.Text = "firmVersion";
            // 
            // btnAutoStepTest
            // 
            btnAutoStepTest.Font = new Font("Microsoft YaHei UI", 10.5F, FontStyle.Bold, GraphicsUnit.Point);
            btnAutoStepTest.Location = new Point(811, 275);
            btnAutoStepTest.Name = "btnAutoStepTest";
            btnAutoStepTest.Size = new Size(152, 55);
            btnAutoStepTest.TabIndex = 1;
            btnAutoStepTest.Text = "AutoStep Test";
            btnAutoStepTest.UseVisualStyleBackColor = true;
            btnAutoStepTest.Click += btnAutoStepTest_Click;
            // 
            // btnFrontDoorInfo
            // 
            btnFrontDoorInfo.Location = new Point(627, 355);
            btnFrontDoorInfo.Name = "btnFrontDoorInfo";
            btnFrontDoorInfo.Size = new Size(152, 55);
            btnFrontDoorInfo.TabIndex = 1;
            btnFrontDoorInfo.Text = "FrontDoor";
            btnFrontDoorInfo.UseVisualStyleBackColor = true;
            btnFrontDoorInfo.Click += btnFrontDoorInfo_Click;
            // 
            // btnFan
            // 
            btnFan.Location = new Point(811, 355);
            btnFan.Name = "btnFan";
            btnFan.Size = new Size(152, 55);
            btnFan.TabIndex = 6;
            btnFan.Text = "Fan";
            btnFan.UseVisualStyleBackColor = true;
            btnFan.Click += btnFan_Click;
            // 
            // btnExternalInterfaces
            // 
            btnExternalInterfaces.Font = new Font("Microsoft YaHei UI", 10.5F, FontStyle.Bold, GraphicsUnit.Point);
            btnExternalInterfaces.Location = new Point(987, 275);
            btnExternalInterfaces.Name = "btnExternalInterfaces";
            btnExternalInterfaces.Size = new Size(152, 55);
            btnExternalInterfaces.TabIndex = 1;
            btnExternalInterfaces.Text = "External Interface";
            btnExternalInterfaces.UseVisualStyleBackColor = true;
            btnExternalInterfaces.Click += btnExternalInterfaces_Click;
            // 
            // txtFanRatio
            // 
            txtFanRatio.Location = new Point(987, 371);
            txtFanRatio.Name = "txtFanRatio";
            txtFanRatio.Size = new Size(100, 23);
            txtFanRatio.TabIndex = 7;
            txtFanRatio.Text = "0.3";
            // 
            // txtTarget
            // 
            txtTarget.Location = new Point(801, 188);
            txtTarget.Name = "txtTarget";
            txtTarget.Size = new Size(100, 23);
            txtTarget.TabIndex = 10;
            txtTarget.Text = "10";
            // 
            // chbUpdate
            // 
            chbUpdate.AutoSize = true;
            chbUpdate.Font = new Font("Microsoft YaHei UI", 14.25F, FontStyle.Regular, GraphicsUnit.Point);
            chbUpdate.Location = new Point(609, 620);
            chbUpdate.Name = "chbUpdate";
            chbUpdate.Size = new Size(145, 29);
            chbUpdate.TabIndex = 11;
            chbUpdate.Text = "Update data";
            chbUpdate.UseVisualStyleBackColor = true;
            chbUpdate.CheckedChanged += chbUpdate_CheckedChanged;
            // 
            // LiquidControllerMainForm
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1233, 661);
            Controls.Add(chbUpdate);
            Controls.Add(txtTarget);
            Controls.Add(txtFanRatio);
            Controls.Add(btnFan);
            Controls.Add(lblVersions);
            Controls.Add(btnTarget);
            Controls.Add(btnControl);
            Controls.Add(btnMeasure);
            Controls.Add(btnVent);
            Controls.Add(dgvData);
            Controls.Add(btnExternalInterfaces);
            Controls.Add(btnAutoStepTest);
            Controls.Add(btnFrontDoorInfo);
            Controls.Add(btnDebug);
            Name = "LiquidControllerMainForm";
            Text = "LiquidMainForm";
            ((System.ComponentModel.ISupportInitialize)dgvData).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
