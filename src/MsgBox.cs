/*
 * A fixed-size yes/no dialog. Callers fill the message, picture and button captions through
 * write-only properties before showing it, and either button closes it with Yes or No as the
 * result.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelviRex
{
    internal class MsgBox : Form
    {
        private Panel panel;
        private Button btnYes;
        private Button btnNo;
        private TextBox textBox;
        private PictureBox pictureBox;
        private IContainer components = null;

        internal MsgBox()
        {
            InitializeComponent();
        }

        internal string Message
        {
            set
            {
                textBox.Text = value;
                // Clearing the selection after setting the text leaves nothing highlighted in the
                // read-only box and puts the caret at the start.
                textBox.SelectionStart = 0;
                textBox.SelectionLength = 0;
            }
        }

        internal Image Picture
        {
            set { pictureBox.Image = value;}
        }

        internal string ButtonNoText
        {
            set { btnNo.Text = value;}
        }

        internal string ButtonYesText
        {
            set { btnYes.Text = value; }
        }

        private void btnNo_Click(object sender, System.EventArgs e)
        {
            // Assigning DialogResult closes a modal form, and the button itself also carries the
            // same result.
            DialogResult = DialogResult.No;
        }

        private void btnYes_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Yes;
        }

        // Parts below are generated code

        protected override void Dispose(bool disposing)
        {
            // components can still be null here, and this guard skips disposing it in that case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel = new System.Windows.Forms.Panel();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.textBox = new System.Windows.Forms.TextBox();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            //
            // panel
            //
            this.panel.BackColor = System.Drawing.Color.White;
            this.panel.Controls.Add(this.pictureBox);
            this.panel.Controls.Add(this.textBox);
            this.panel.Location = new System.Drawing.Point(1, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(289, 85);
            this.panel.TabIndex = 0;
            //
            // pictureBox
            //
            this.pictureBox.Location = new System.Drawing.Point(11, 18);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(48, 44);
            this.pictureBox.TabIndex = 1;
            this.pictureBox.TabStop = false;
            //
            // textBox
            //
            this.textBox.BackColor = System.Drawing.Color.White;
            this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox.Location = new System.Drawing.Point(77, 18);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            this.textBox.Size = new System.Drawing.Size(202, 64);
            this.textBox.TabIndex = 0;
            this.textBox.TabStop = false;
            //
            // btnYes
            //
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnYes.Location = new System.Drawing.Point(100, 94);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(87, 26);
            this.btnYes.TabIndex = 1;
            this.btnYes.Text = "btnYes";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            //
            // btnNo
            //
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.Location = new System.Drawing.Point(193, 94);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(87, 26);
            this.btnNo.TabIndex = 2;
            this.btnNo.Text = "btnNo";
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // MsgBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(289, 132);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.panel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MsgBox";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MelviRex (default)";
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
