namespace BRARITOR
{
    partial class MainWindow
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cameraImageBox = new System.Windows.Forms.PictureBox();
            this.rovImageBox = new System.Windows.Forms.PictureBox();
            this.kinectTextBox = new System.Windows.Forms.RichTextBox();
            this.sendingTextBox = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.cameraImageBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rovImageBox)).BeginInit();
            this.SuspendLayout();
            // 
            // cameraImageBox
            // 
            this.cameraImageBox.BackColor = System.Drawing.Color.Black;
            this.cameraImageBox.Location = new System.Drawing.Point(12, 12);
            this.cameraImageBox.Name = "cameraImageBox";
            this.cameraImageBox.Size = new System.Drawing.Size(640, 480);
            this.cameraImageBox.TabIndex = 0;
            this.cameraImageBox.TabStop = false;
            // 
            // rovImageBox
            // 
            this.rovImageBox.Location = new System.Drawing.Point(664, 12);
            this.rovImageBox.Name = "rovImageBox";
            this.rovImageBox.Size = new System.Drawing.Size(420, 520);
            this.rovImageBox.TabIndex = 1;
            this.rovImageBox.TabStop = false;
            // 
            // kinectTextBox
            // 
            this.kinectTextBox.Location = new System.Drawing.Point(12, 504);
            this.kinectTextBox.Name = "kinectTextBox";
            this.kinectTextBox.ReadOnly = true;
            this.kinectTextBox.Size = new System.Drawing.Size(314, 150);
            this.kinectTextBox.TabIndex = 2;
            this.kinectTextBox.Text = "";
            // 
            // sendingTextBox
            // 
            this.sendingTextBox.Location = new System.Drawing.Point(338, 504);
            this.sendingTextBox.Name = "sendingTextBox";
            this.sendingTextBox.ReadOnly = true;
            this.sendingTextBox.Size = new System.Drawing.Size(314, 150);
            this.sendingTextBox.TabIndex = 3;
            this.sendingTextBox.Text = "";
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1096, 666);
            this.Controls.Add(this.sendingTextBox);
            this.Controls.Add(this.kinectTextBox);
            this.Controls.Add(this.rovImageBox);
            this.Controls.Add(this.cameraImageBox);
            this.Name = "MainWindow";
            this.Text = "ROV Control";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.cameraImageBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rovImageBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox cameraImageBox;
        private System.Windows.Forms.PictureBox rovImageBox;
        private System.Windows.Forms.RichTextBox kinectTextBox;
        private System.Windows.Forms.RichTextBox sendingTextBox;
    }
}
