/*
 * Builds a fixed WinForms layout of five content panels and two header panels, then makes every
 * text box read-only. Each content panel holds a borderless multiline text box; panelMid3 also
 * holds three check boxes and panelMid4 the progress bar, while the header panels hold a label
 * and, in one, a 48x48 picture box. Other classes reach the controls only through the getter and
 * setter methods below, which hand out or change the live designer instances. The constructor must
 * call InitializeComponent before MakeReadOnly, because the controls only exist once it has run.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace MelviRex
{
    /// <summary>
    /// This gui class defines the arrangement and names of the panels,
    /// contents of the panels and makes the contained elements readonly.
    /// </summary>
    internal class GuiPanels : UserControl
    {
        #region private classes
        private Panel panelMid2;
        private ProgressBar progressBar1;
        private Panel panelMid1;
        private Panel panelMid3;
        private Panel panelMid4;
        private Panel panelMid5;
        private CheckBox checkBoxDriver;
        private CheckBox checkBoxData;
        private CheckBox checkBoxSettings;
        private Panel panelUpper;
        private Label labelPanelUpper;
        private Panel panelUpperWithIcon;
        private Label labelPanelUpperWithIcon;
        private PictureBox pictureBoxPanelUpperWithIcon;
        private TextBox textBoxPanel1;
        private TextBox textBoxPanel2;
        private TextBox textBoxPanel3;
        private TextBox textBoxPanel4;
        private TextBox textBoxPanel5;
        #endregion

        #region Dispose() and InitializeComponent() code from Microsoft .NET

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelMid2 = new System.Windows.Forms.Panel();
            this.textBoxPanel2 = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.panelMid1 = new System.Windows.Forms.Panel();
            this.textBoxPanel1 = new System.Windows.Forms.TextBox();
            this.panelMid3 = new System.Windows.Forms.Panel();
            this.textBoxPanel3 = new System.Windows.Forms.TextBox();
            this.checkBoxDriver = new System.Windows.Forms.CheckBox();
            this.checkBoxData = new System.Windows.Forms.CheckBox();
            this.checkBoxSettings = new System.Windows.Forms.CheckBox();
            this.panelMid4 = new System.Windows.Forms.Panel();
            this.textBoxPanel4 = new System.Windows.Forms.TextBox();
            this.panelMid5 = new System.Windows.Forms.Panel();
            this.textBoxPanel5 = new System.Windows.Forms.TextBox();
            this.panelUpper = new System.Windows.Forms.Panel();
            this.labelPanelUpper = new System.Windows.Forms.Label();
            this.panelUpperWithIcon = new System.Windows.Forms.Panel();
            this.pictureBoxPanelUpperWithIcon = new System.Windows.Forms.PictureBox();
            this.labelPanelUpperWithIcon = new System.Windows.Forms.Label();
            this.panelMid2.SuspendLayout();
            this.panelMid1.SuspendLayout();
            this.panelMid3.SuspendLayout();
            this.panelMid4.SuspendLayout();
            this.panelMid5.SuspendLayout();
            this.panelUpper.SuspendLayout();
            this.panelUpperWithIcon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPanelUpperWithIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // panelMid2
            // 
            this.panelMid2.Controls.Add(this.textBoxPanel2);
            this.panelMid2.Location = new System.Drawing.Point(425, 19);
            this.panelMid2.Name = "panelMid2";
            this.panelMid2.Size = new System.Drawing.Size(380, 216);
            this.panelMid2.TabIndex = 6;
            // 
            // textBoxPanel2
            // 
            this.textBoxPanel2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxPanel2.Location = new System.Drawing.Point(16, 18);
            this.textBoxPanel2.Multiline = true;
            this.textBoxPanel2.Name = "textBoxPanel2";
            this.textBoxPanel2.Size = new System.Drawing.Size(350, 195);
            this.textBoxPanel2.TabIndex = 3;
            // 
            // progressBar1
            // 
            this.progressBar1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBar1.Location = new System.Drawing.Point(25, 165);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(330, 22);
            this.progressBar1.TabIndex = 2;
            // 
            // panelMid1
            // 
            this.panelMid1.Controls.Add(this.textBoxPanel1);
            this.panelMid1.Location = new System.Drawing.Point(21, 19);
            this.panelMid1.Name = "panelMid1";
            this.panelMid1.Size = new System.Drawing.Size(380, 216);
            this.panelMid1.TabIndex = 7;
            // 
            // textBoxPanel1
            // 
            this.textBoxPanel1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxPanel1.Location = new System.Drawing.Point(19, 18);
            this.textBoxPanel1.Multiline = true;
            this.textBoxPanel1.Name = "textBoxPanel1";
            this.textBoxPanel1.Size = new System.Drawing.Size(350, 195);
            this.textBoxPanel1.TabIndex = 2;
            // 
            // panelMid3
            // 
            this.panelMid3.Controls.Add(this.textBoxPanel3);
            this.panelMid3.Controls.Add(this.checkBoxDriver);
            this.panelMid3.Controls.Add(this.checkBoxData);
            this.panelMid3.Controls.Add(this.checkBoxSettings);
            this.panelMid3.Location = new System.Drawing.Point(21, 254);
            this.panelMid3.Name = "panelMid3";
            this.panelMid3.Size = new System.Drawing.Size(380, 216);
            this.panelMid3.TabIndex = 8;
            // 
            // textBoxPanel3
            // 
            this.textBoxPanel3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxPanel3.Location = new System.Drawing.Point(19, 19);
            this.textBoxPanel3.Multiline = true;
            this.textBoxPanel3.Name = "textBoxPanel3";
            this.textBoxPanel3.Size = new System.Drawing.Size(350, 59);
            this.textBoxPanel3.TabIndex = 4;
            // 
            // checkBoxDriver
            // 
            this.checkBoxDriver.AutoSize = true;
            this.checkBoxDriver.Location = new System.Drawing.Point(90, 130);
            this.checkBoxDriver.Name = "checkBoxDriver";
            this.checkBoxDriver.Size = new System.Drawing.Size(102, 17);
            this.checkBoxDriver.TabIndex = 4;
            this.checkBoxDriver.Text = "checkBoxDriver";
            this.checkBoxDriver.UseVisualStyleBackColor = true;
            this.checkBoxDriver.Visible = false;
            // 
            // checkBoxData
            // 
            this.checkBoxData.AutoSize = true;
            this.checkBoxData.Location = new System.Drawing.Point(90, 107);
            this.checkBoxData.Name = "checkBoxData";
            this.checkBoxData.Size = new System.Drawing.Size(97, 17);
            this.checkBoxData.TabIndex = 3;
            this.checkBoxData.Text = "checkBoxData";
            this.checkBoxData.UseVisualStyleBackColor = true;
            // 
            // checkBoxSettings
            // 
            this.checkBoxSettings.AutoSize = true;
            this.checkBoxSettings.Location = new System.Drawing.Point(90, 84);
            this.checkBoxSettings.Name = "checkBoxSettings";
            this.checkBoxSettings.Size = new System.Drawing.Size(112, 17);
            this.checkBoxSettings.TabIndex = 2;
            this.checkBoxSettings.Text = "checkBoxSettings";
            this.checkBoxSettings.UseVisualStyleBackColor = true;
            // 
            // panelMid4
            // 
            this.panelMid4.Controls.Add(this.textBoxPanel4);
            this.panelMid4.Controls.Add(this.progressBar1);
            this.panelMid4.Location = new System.Drawing.Point(425, 254);
            this.panelMid4.Name = "panelMid4";
            this.panelMid4.Size = new System.Drawing.Size(380, 216);
            this.panelMid4.TabIndex = 9;
            // 
            // textBoxPanel4
            // 
            this.textBoxPanel4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxPanel4.Location = new System.Drawing.Point(16, 19);
            this.textBoxPanel4.Multiline = true;
            this.textBoxPanel4.Name = "textBoxPanel4";
            this.textBoxPanel4.Size = new System.Drawing.Size(350, 123);
            this.textBoxPanel4.TabIndex = 4;
            // 
            // panelMid5
            // 
            this.panelMid5.Controls.Add(this.textBoxPanel5);
            this.panelMid5.Location = new System.Drawing.Point(21, 493);
            this.panelMid5.Name = "panelMid5";
            this.panelMid5.Size = new System.Drawing.Size(380, 216);
            this.panelMid5.TabIndex = 10;
            // 
            // textBoxPanel5
            // 
            this.textBoxPanel5.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxPanel5.Location = new System.Drawing.Point(19, 19);
            this.textBoxPanel5.Multiline = true;
            this.textBoxPanel5.Name = "textBoxPanel5";
            this.textBoxPanel5.Size = new System.Drawing.Size(350, 194);
            this.textBoxPanel5.TabIndex = 5;
            // 
            // panelUpper
            // 
            this.panelUpper.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelUpper.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelUpper.Controls.Add(this.labelPanelUpper);
            this.panelUpper.Location = new System.Drawing.Point(425, 493);
            this.panelUpper.Name = "panelUpper";
            this.panelUpper.Size = new System.Drawing.Size(388, 87);
            this.panelUpper.TabIndex = 11;
            // 
            // labelPanelUpper
            // 
            this.labelPanelUpper.AutoSize = true;
            this.labelPanelUpper.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPanelUpper.Location = new System.Drawing.Point(20, 32);
            this.labelPanelUpper.Name = "labelPanelUpper";
            this.labelPanelUpper.Size = new System.Drawing.Size(126, 20);
            this.labelPanelUpper.TabIndex = 0;
            this.labelPanelUpper.Text = "labelPanelUpper";
            // 
            // panelUpperWithIcon
            // 
            this.panelUpperWithIcon.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelUpperWithIcon.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelUpperWithIcon.Controls.Add(this.pictureBoxPanelUpperWithIcon);
            this.panelUpperWithIcon.Controls.Add(this.labelPanelUpperWithIcon);
            this.panelUpperWithIcon.Location = new System.Drawing.Point(425, 622);
            this.panelUpperWithIcon.Name = "panelUpperWithIcon";
            this.panelUpperWithIcon.Size = new System.Drawing.Size(388, 87);
            this.panelUpperWithIcon.TabIndex = 12;
            // 
            // pictureBoxPanelUpperWithIcon
            // 
            this.pictureBoxPanelUpperWithIcon.Location = new System.Drawing.Point(24, 20);
            this.pictureBoxPanelUpperWithIcon.Name = "pictureBoxPanelUpperWithIcon";
            this.pictureBoxPanelUpperWithIcon.Size = new System.Drawing.Size(48, 48);
            this.pictureBoxPanelUpperWithIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxPanelUpperWithIcon.TabIndex = 1;
            this.pictureBoxPanelUpperWithIcon.TabStop = false;
            // 
            // labelPanelUpperWithIcon
            // 
            this.labelPanelUpperWithIcon.AutoSize = true;
            this.labelPanelUpperWithIcon.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPanelUpperWithIcon.Location = new System.Drawing.Point(86, 32);
            this.labelPanelUpperWithIcon.Name = "labelPanelUpperWithIcon";
            this.labelPanelUpperWithIcon.Size = new System.Drawing.Size(189, 20);
            this.labelPanelUpperWithIcon.TabIndex = 0;
            this.labelPanelUpperWithIcon.Text = "labelPanelUpperWithIcon";
            // 
            // GuiPanels
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelUpperWithIcon);
            this.Controls.Add(this.panelUpper);
            this.Controls.Add(this.panelMid5);
            this.Controls.Add(this.panelMid4);
            this.Controls.Add(this.panelMid3);
            this.Controls.Add(this.panelMid1);
            this.Controls.Add(this.panelMid2);
            this.Name = "GuiPanels";
            this.Size = new System.Drawing.Size(828, 752);
            this.panelMid2.ResumeLayout(false);
            this.panelMid2.PerformLayout();
            this.panelMid1.ResumeLayout(false);
            this.panelMid1.PerformLayout();
            this.panelMid3.ResumeLayout(false);
            this.panelMid3.PerformLayout();
            this.panelMid4.ResumeLayout(false);
            this.panelMid4.PerformLayout();
            this.panelMid5.ResumeLayout(false);
            this.panelMid5.PerformLayout();
            this.panelUpper.ResumeLayout(false);
            this.panelUpper.PerformLayout();
            this.panelUpperWithIcon.ResumeLayout(false);
            this.panelUpperWithIcon.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPanelUpperWithIcon)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion
        #region public functions
        /// <summary>
        /// Sets all panel elements to readonly
        /// </summary>
        internal GuiPanels()
        {
            InitializeComponent();
            // Walking this.Controls reaches only the seven top-level panels; the text boxes are
            // found by recursing into each panel.
            MakeReadOnly(this.Controls);
        }

        /// <summary>
        /// Sets the contained panel textbox and panel elements (possibly recursively
        /// to readonly.
        /// </summary>
        /// <param name="controls">All controls on a certain panel</param>
        internal void MakeReadOnly(Control.ControlCollection controls)
        {
            // Types are compared exactly with GetType, so any subclass of TextBox or Panel is
            // skipped, as are CheckBox, ProgressBar, Label and PictureBox.
            foreach (Control control in controls)
            {
                if ((control.GetType() != typeof(TextBox)) && (control.GetType() != typeof(Panel))) continue;
                if (control.GetType() == typeof(TextBox))
                {
                    TextBox textbox = control as TextBox;
                    if (textbox != null)
                    {
                        // BackColor is set to White after ReadOnly so the box shows white instead
                        // of the read-only colour.
                        textbox.ReadOnly = true;
                        textbox.BackColor = Color.White;
                    }
                }
                else
                {
                    Panel panel = control as Panel;
                    // Recursion follows panel nesting to any depth; here every panel is one level
                    // below the control, so one recursive call per panel suffices.
                    if (panel != null) MakeReadOnly(panel.Controls); // recursively find readonly items
                }
            }
        }


        /// <summary>
        /// Allows other classes to query panels for their content or instance
        /// </summary>
        /// <returns>Selected panel instance</returns>
        internal Panel getPanelMid1()
        {
            // Each getter returns the live control rather than a copy, so text, visibility or
            // enabled changes made by a caller appear on screen at once.
            return panelMid1;
        }
        internal Panel getPanelMid2()
        {
            return panelMid2;
        }
        internal Panel getPanelMid3()
        {
            return panelMid3;
        }
        internal Panel getPanelMid4()
        {
            return panelMid4;
        }
        internal Panel getPanelMid5()
        {
            return panelMid5;
        }
        internal TextBox getPanelMid1Textbox()
        {
            return textBoxPanel1;
        }
        internal TextBox getPanelMid2Textbox()
        {
            return textBoxPanel2;
        }
        internal TextBox getPanelMid3Textbox()
        {
            return textBoxPanel3;
        }
        internal TextBox getPanelMid4Textbox()
        {
            return textBoxPanel4;
        }
        internal TextBox getPanelMid5Textbox()
        {
            return textBoxPanel5;
        }

        internal Panel getPanelUpper()
        {
            return panelUpper;
        }
        internal Panel getPanelUpperWithIcon()
        {
            return panelUpperWithIcon;
        }
        /// <summary>
        /// Only the label text changes; the label has AutoSize set, so it grows with the string
        /// instead of clipping it.
        /// </summary>
        internal void setPanelUpperText(string str)
        {
            labelPanelUpper.Text = str;
        }
        internal void setPanelUpperTextWithIcon(string str)
        {
            labelPanelUpperWithIcon.Text = str;
        }
        /// <summary>
        /// The picture box uses StretchImage, so any image is scaled to 48x48 pixels.
        /// </summary>
        internal void setPanelUpperIcon(Image image)
        {
            pictureBoxPanelUpperWithIcon.Image = image;
        }

        internal CheckBox getCheckBoxData()
        {
            return checkBoxData;
        }
        internal CheckBox getCheckBoxSettings()
        {
            return checkBoxSettings;
        }
        /// <summary>
        /// checkBoxDriver starts with Visible set to false, so a caller must show it explicitly;
        /// the other two check boxes are visible from the start.
        /// </summary>
        internal CheckBox getCheckBoxDriver()
        {
            return checkBoxDriver;
        }

        internal void setLabelCheckBoxData(string str)
        {
            checkBoxData.Text = str;
        }
        internal void setLabelCheckBoxSettings(string str)
        {
            checkBoxSettings.Text = str;
        }
        internal void setLabelCheckBoxDriver(string str)
        {
            checkBoxDriver.Text = str;
        }

        /// <summary>
        /// The bar sits in panelMid4 at y=165, below textBoxPanel4, which spans y=19 to 142 (19 +
        /// 123), so the two never overlap.
        /// </summary>
        internal ProgressBar getProgressBar()
        {
            return progressBar1;
        }
        #endregion
    }
}
