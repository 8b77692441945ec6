namespace HBModManager
{
    partial class Form2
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
            label = new Label();
            url = new TextBox();
            ok = new Button();
            cancel = new Button();
            SuspendLayout();
            // 
            // label
            // 
            label.AutoSize = true;
            label.Location = new Point(12, 9);
            label.Name = "label";
            label.Text = "Paste the mod's Thunderstore page URL:";
            // 
            // url
            // 
            url.Location = new Point(12, 32);
            url.Name = "url";
            url.Size = new Size(476, 27);
            url.TabIndex = 0;
            // 
            // ok
            // 
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(294, 65);
            ok.Name = "ok";
            ok.Size = new Size(94, 29);
            ok.TabIndex = 1;
            ok.Text = "OK";
            ok.UseVisualStyleBackColor = true;
            // 
            // cancel
            // 
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(394, 65);
            cancel.Name = "cancel";
            cancel.Size = new Size(94, 29);
            cancel.TabIndex = 2;
            cancel.Text = "Cancel";
            cancel.UseVisualStyleBackColor = true;
            // 
            // Form2
            // 
            AcceptButton = ok;
            AutoScaleMode = AutoScaleMode.None;
            CancelButton = cancel;
            ClientSize = new Size(500, 106);
            Controls.Add(cancel);
            Controls.Add(ok);
            Controls.Add(url);
            Controls.Add(label);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form2";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Install";
            ResumeLayout(false);
            PerformLayout();
        }

        private Label label;
        private TextBox url;
        private Button ok;
        private Button cancel;
    }
}
