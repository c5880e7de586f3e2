/*
 * A fixed-size wizard window that steps through five screens: welcome, device check, option
 * choice, progress and result. The current screen lives in currentState. Next and Back change it
 * by one, and StateMachine then runs that screen's method. Each screen method swaps in a middle
 * and an upper panel taken from one shared GuiPanels instance and asks the Controller for that
 * screen's outcome. SetController must be called before Run, because every screen method uses
 * myController. SetProgressBarValue may be called from other threads and moves the update onto the
 * window's thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using MelviRex.Properties;

namespace MelviRex
{
    internal class Gui : Form
    {
        private Button btnNext;
        private Panel panelLower;
        private Panel panelLeft;
        private Panel panelMid;
        private Panel panelUpper;
        private Button btnCancel;
        ResourceManager rm;
        PictureBox pictureBoxLeft;
        /// <summary>
        /// Holds the prebuilt middle and upper panels, the checkboxes and the progress bar; the
        /// same instance is reused for every screen, so text and checkbox state carry over between
        /// visits.
        /// </summary>
        GuiPanels myUserControl;
        private Button btnBack;
        /// <summary>
        /// Advanced and rewound with += 1 and -= 1, so the member order of ScreenState is the
        /// wizard's screen order.
        /// </summary>
        ScreenState currentState;
        Controller myController;
        /// <summary>
        /// When true, Next reruns the current screen instead of advancing; only
        /// StateDeviceCheckScreen sets it to true, and every other screen resets it.
        /// </summary>
        bool nextMeansRepeat = false;

        /// <summary>
        /// Undefined and EndOfEnumeration bracket the real screens, so one step past either end
        /// lands on a value that StateMachine treats specially.
        /// </summary>
        enum ScreenState
        {
            Undefined, WelcomeScreen, DeviceCheckScreen, ChooseOptionsScreen, ProgressScreen, CompleteOrNotScreen, EndOfEnumeration
        }

        /// <summary>
        /// Order matters: the controls must exist before MakeReadOnly walks them, and Init sets the
        /// start screen; the controller is still unset here, so Run must wait for SetController.
        /// </summary>
        internal Gui()
        {
            Logger.WriteLine();

            InitializeComponent();
            MakeReadOnly(Controls);

            // Prohibit resizing window
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;

            Init();
        }

        /// <summary>
        /// Walks the control tree recursively, matching exact types only, so subclasses of TextBox
        /// or Panel are neither changed nor descended into; text boxes become read-only with a
        /// white background.
        /// </summary>
        internal void MakeReadOnly(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                // Only text boxes and panels are necessary in our case
                if (control.GetType() == typeof(TextBox) || control.GetType() == typeof(Panel))
                {
                    // Is this control a text box?
                    if (control.GetType() == typeof(TextBox))
                    {
                        // Yes
                        TextBox textBox = control as TextBox;
                        if (textBox != null)
                        {
                            textBox.ReadOnly = true;
                            textBox.BackColor = System.Drawing.Color.White;
                        }
                    }

                    // Is this control a panel?
                    else
                    {
                        // Yes
                        Panel panel = control as Panel;
                        // Descends so text boxes nested inside panels at any depth are also
                        // covered.
                        if (panel != null) MakeReadOnly(panel.Controls);      // Recursion
                    }
                }
            }
        }

        internal void SetController(Controller myController)
        {
            Logger.WriteLine();

            this.myController = myController;
        }

        internal void Run()
        {
            Logger.WriteLine();

            // Shows the first screen; Init has already set currentState to WelcomeScreen.
            StateMachine();
        }

        private void Init()
        {
            Logger.WriteLine();

            currentState = ScreenState.WelcomeScreen;
            // All visible texts are looked up from this resource set by key; a missing key makes
            // GetString return null.
            rm = new ResourceManager("MelviRex.Resources.MelviRex", GetType().Assembly);
            myUserControl = new GuiPanels();

            myUserControl.getCheckBoxDriver().Visible = true;
        }

        private void StateMachine()
        {
            Logger.WriteLine("currentState = " + currentState.ToString());

            switch (currentState)
            {
                case ScreenState.Undefined:
                    Logger.WriteLine("Error: StateMachine state is Undefined!");
                    break;

                case ScreenState.WelcomeScreen:
                    StateWelcomeScreen();
                    break;

                case ScreenState.DeviceCheckScreen:
                    StateDeviceCheckScreen();
                    break;

                case ScreenState.ChooseOptionsScreen:
                    StateChooseOptionsScreen();
                    break;

                case ScreenState.ProgressScreen:
                    StateProgressScreen();
                    break;

                case ScreenState.CompleteOrNotScreen:
                    StateCompleteOrNotScreen();
                    break;

                case ScreenState.EndOfEnumeration:
                    Logger.WriteLine("Error: StateMachine state is EndOfEnumeration!");
                    StateEndOfEnumeration();
                    break;

                default:
                    Logger.WriteLine("Error: StateMachine state is default!");
                    break;
            }
        }

        private void StateWelcomeScreen()
        {
            Logger.WriteLine();

            // Init window elements
            ActivatePanelUpper(rm.GetString("strWelcomeScreenLabelUpper"),
                               Resources.MelviRex_48x48);
            // Window title is the product name and tool name separated by a space.
            Text = rm.GetString("strProductName") + " " + rm.GetString("strToolName");
            pictureBoxLeft.SizeMode = PictureBoxSizeMode.StretchImage;
            nextMeansRepeat = false;

            // Init upper and lower behavior
            btnBack.Text = rm.GetString("strBtnBack");
            btnNext.Text = rm.GetString("strBtnNext");
            btnCancel.Text = rm.GetString("strBtnClose");

            // Does the mid part require backwards compatibility?
            if (myController.StateWelcomeScreen())
            {
                // Yes
                ActivatePanelMid(rm.GetString("strWelcomeScreenPanelMid"), ScreenState.WelcomeScreen);
                btnBack.Visible = false;
                btnNext.Visible = true;
                btnNext.Enabled = true;
            }
            else
            {
                // No
                ActivatePanelMid(rm.GetString("strWelcomeScreenPanelMid2"), ScreenState.WelcomeScreen);
                btnBack.Visible = false;
                btnNext.Visible = true;
            }
        }

        private void StateDeviceCheckScreen()
        {
            Logger.WriteLine();

            // Driver check successful? (e.g. device not attached)
            if (false == myController.StateDeviceCheckScreen())
            {
                // Yes
                nextMeansRepeat = false;
                btnNext_Click();
            }
            else
            {
                // Init window elements
                ActivatePanelUpper(rm.GetString("strDeviceCheckScreenLabelUpper"),
                                   Resources.Warning_message_48x48);
                ActivatePanelMid(rm.GetString("strDeviceCheckScreenPanelMid"), ScreenState.DeviceCheckScreen);
                nextMeansRepeat = true;
                btnBack.Visible = false;
                btnNext.Enabled = true;
            }
        }

        private void StateChooseOptionsScreen()
        {
            Logger.WriteLine();

            // Init window elements
            ActivatePanelMid(rm.GetString("strChooseOptionsScreenPanelMid"),
                             ScreenState.ChooseOptionsScreen);
            ActivatePanelUpper(rm.GetString("strChooseOptionsScreenLabelUpper"),
                               Resources.Options_48x48);
            // The Next button is relabelled here, and pressing it advances to ProgressScreen,
            // where the cleanup is handed to the controller.
            btnNext.Text = rm.GetString("strBtnCleanup");

            // Init upper and lower behavior
            nextMeansRepeat = false;
            btnBack.Visible = false;

            // Set checkbox labels
            myUserControl.setLabelCheckBoxData(rm.GetString("strLabelUserData"));
            myUserControl.setLabelCheckBoxSettings(rm.GetString("strLabelUserSettings"));
            myUserControl.setLabelCheckBoxDriver(rm.GetString("strLabelRegistrations"));

            // Init checkboxes => uncheck all
            myUserControl.getCheckBoxSettings().Checked = false;
            myUserControl.getCheckBoxData().Checked = false;
            myUserControl.getCheckBoxDriver().Checked = false;

            myController.StateChooseOptionsScreen();
        }

        private void StateProgressScreen()
        {
            Logger.WriteLine();

            // Init upper and lower behavior
            nextMeansRepeat = false;
            // All navigation is hidden while the controller works; only StateCompleteOrNotScreen
            // brings back btnCancel, and btnNext stays hidden from here on.
            btnBack.Visible = false;
            btnNext.Visible = false;
            btnCancel.Visible = false;

            // Init window elements
            ActivatePanelMid(rm.GetString("strProgressScreenPanelMid"), ScreenState.ProgressScreen);
            ActivatePanelUpper(rm.GetString("strProgressScreenLabelUpper"),
                               Resources.MelviRex_48x48);

            // Inform the controller what the user would like to cleanup
            InputArguments userInput = new InputArguments();
            userInput.settings = myUserControl.getCheckBoxSettings().Checked;
            userInput.data = myUserControl.getCheckBoxData().Checked;
            userInput.driver = myUserControl.getCheckBoxDriver().Checked;
            Logger.WriteLine("Checkbox Settings = " + userInput.settings + Environment.NewLine +
                             "Checkbox Data     = " + userInput.data + Environment.NewLine +
                             "Checkbox Driver   = " + userInput.driver);
            myController.StateProgressScreen(userInput);
        }

        private void StateCompleteOrNotScreen()
        {
            Logger.WriteLine();

            // On the last screen Cancel becomes Close and is the only visible button;
            // btnCancel_Click handles it differently in this state.
            btnCancel.Text = rm.GetString("strBtnClose");
            btnCancel.Visible = true;
            nextMeansRepeat = false;
            pictureBoxLeft.Image = Resources.SetupCompleteXcropped;

            // The controller's answer picks between the success and failure texts and icons.
            if (myController.StateCompleteOrNotScreen())
            {
                // Init window elements
                ActivatePanelMid(rm.GetString("strCompleteOrNotScreenPanelMidOk"), ScreenState.CompleteOrNotScreen);
                ActivatePanelUpper(rm.GetString("strCompleteOrNotScreenLabelUpperOk"),
                                  Resources.OK_48x48);
            }
            else
            {
                // Init window elements
                ActivatePanelMid(rm.GetString("strCompleteOrNotScreenPanelMidNok"), ScreenState.CompleteOrNotScreen);
                ActivatePanelUpper(rm.GetString("strCompleteOrNotScreenLabelUpperNok"),
                                   Resources.Critical_Message_48x48);
            }
        }

        private void StateEndOfEnumeration()
        {
            Logger.WriteLine();

            // Reached when Next is pressed on the last screen: stepping back one returns to
            // CompleteOrNotScreen, so that screen is shown again.
            currentState -= 1;
            StateMachine();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            Logger.WriteLine();

            // Every screen method that touches btnBack hides it, so this handler only runs while
            // the button keeps its initial visibility.
            currentState -= 1;
            StateMachine();
        }

        /// <summary>
        /// Lets code without an event source trigger Next; StateDeviceCheckScreen uses it to skip
        /// ahead.
        /// </summary>
        internal void btnNext_Click()
        {
            btnNext_Click(null, new EventArgs());
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            Logger.WriteLine("nextMeansRepeat = " + nextMeansRepeat);

            // Repeat reruns the same screen method; otherwise the state advances first, e.g.
            // DeviceCheckScreen becomes ChooseOptionsScreen.
            if (nextMeansRepeat == true)
            {
                StateMachine();
            }
            else
            {
                currentState += 1;
                StateMachine();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Logger.WriteLine();

            // Only on the result screen is the controller asked again for success. Success with
            // the driver option chosen leads to a restart prompt. Any other case, and Close on any
            // other screen, exits.
            if (currentState == ScreenState.CompleteOrNotScreen)
            {
                // Do the last message box, which asks the user for reboot
                if (myController.StateCompleteOrNotScreen())
                {
                    Logger.WriteLine("Cleanup successful.");

                    // Are we finished with this Windows App?
                    if (myUserControl.getCheckBoxDriver().Checked)
                    {
                        // No
                        AskForRestart();
                    }
                    else
                    {
                        // Finish this Windows App
                        Application.Exit();
                    }
                }
                else
                {
                    // Finish this Windows App
                    Logger.WriteLine("Cleanup not successful, exit application.");
                    Application.Exit();
                }
            }
            else
            {
                Application.Exit();
            }
        }

        private void AskForRestart()
        {
            Logger.WriteLine();

            MsgBox messageBox = new MsgBox();
            messageBox.Text = rm.GetString("strProductName") + " " + rm.GetString("strToolName");
            messageBox.Message = rm.GetString("strMessageBoxRestart");
            messageBox.ButtonNoText = rm.GetString("strBtnNo");
            messageBox.ButtonYesText = rm.GetString("strBtnYes");
            messageBox.Picture = Resources.Warning_message_48x48;

            // Show MsgBox as Dialog
            messageBox.ShowDialog();

            // DialogResult is read after the modal dialog returns; any result other than Yes,
            // including closing the box, exits without a restart.
            if (messageBox.DialogResult == DialogResult.Yes)
            {
                Logger.WriteLine("User's choice: Restart computer!");

                // Restart computer
                WindowState = FormWindowState.Minimized;
                // Runs the Windows shutdown command: /r restarts, /f forces applications closed
                // and /t 1 waits one second. The application itself is not told to exit here.
                System.Diagnostics.Process.Start("ShutDown", "/r /f /t 1");
            }
            else
            {
                Logger.WriteLine("User's choice: Don't restart computer!");

                Application.Exit();
            }
        }

        /// <summary>
        /// Removes the current middle panel and shows the GuiPanels panel that belongs to the given
        /// screen, after setting its text. The parameter shadows the field of the same name. For a
        /// state with no branch, panelMid keeps its old value and is added back.
        /// </summary>
        private bool ActivatePanelMid(string text, ScreenState currentState)
        {
            Logger.WriteLine();

            // Hide the old panelMid
            Controls.Remove(panelMid);

            // What is the current state?
            if (currentState == ScreenState.WelcomeScreen)
            {
                myUserControl.getPanelMid1Textbox().Text = text;
                panelMid = myUserControl.getPanelMid1();
            }
            else if (currentState == ScreenState.DeviceCheckScreen)
            {
                myUserControl.getPanelMid2Textbox().Text = text;
                panelMid = myUserControl.getPanelMid2();
            }
            else if (currentState == ScreenState.ChooseOptionsScreen)
            {
                myUserControl.getPanelMid3Textbox().Text = text;
                panelMid = myUserControl.getPanelMid3();
            }
            else if (currentState == ScreenState.ProgressScreen)
            {
                myUserControl.getPanelMid4Textbox().Text = text;
                // Moves the caret to the end of the progress text.
                myUserControl.getPanelMid4Textbox().SelectionStart = myUserControl.getPanelMid4Textbox().Text.Length;
                panelMid = myUserControl.getPanelMid4();
            }
            else if (currentState == ScreenState.CompleteOrNotScreen)
            {
                myUserControl.getPanelMid5Textbox().Text = text;
                panelMid = myUserControl.getPanelMid5();
            }

            // Does panelMid options now contain valid options?
            if (panelMid != null)
            {
                // Yes, activate panelMid
                panelMid.Location = new System.Drawing.Point(185, 95);
                Controls.Add(panelMid);
                // Paints the new panel at once instead of waiting for the next paint message.
                Update();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A null image selects the plain upper panel; every caller in this class passes an image,
        /// so the icon variant is the one shown.
        /// </summary>
        private bool ActivatePanelUpper(string text, Image image)
        {
            Logger.WriteLine();

            // Hide the old panelUpper
            Controls.Remove(panelUpper);

            // Is an icon requested?
            if (image == null)
            {
                // No
                panelUpper = myUserControl.getPanelUpper();
                myUserControl.setPanelUpperText(text);
            }
            else
            {
                // Yes
                panelUpper = myUserControl.getPanelUpperWithIcon();
                myUserControl.setPanelUpperIcon(image);
                myUserControl.setPanelUpperTextWithIcon(text);
            }

            // Does panelUpper options now contain valid options?
            if (panelUpper != null)
            {
                // Yes, activate panelUpper
                panelUpper.Location = new System.Drawing.Point(181, 0);
                Controls.Add(panelUpper);
                Update();
                return true;
            }
            else
            {
                return false;
            }
        }

        delegate void SetProgressBarDelegate(int value);   // Delegate

        /// <summary>
        /// Clamps out-of-range values before use. With the default range of 0 to 100, -5 becomes 0
        /// and 130 becomes 100. From another thread, Invoke blocks the caller until the window's
        /// thread reruns this method, which then takes the else branch.
        /// </summary>
        internal void SetProgressBarValue(int value)
        {
            // Check input validity
            if (myUserControl.getProgressBar().Minimum > value) value = 0;
            else if (myUserControl.getProgressBar().Maximum < value) value = 100;

            // Method is called from another thread, marshal the method call
            // to the thread that the control was created on
            if (InvokeRequired == true)
            {
                SetProgressBarDelegate method = new SetProgressBarDelegate(SetProgressBarValue);
                Invoke(method, new object[] { value });
            }
            else
            {
                myUserControl.getProgressBar().Value = value;
                myUserControl.getProgressBar().Refresh();
            }
        }

        /// <summary>
        /// Reads the bar directly without marshalling; together with GetProgressBarMaximum it lets
        /// a caller work out a next value relative to the bar's range.
        /// </summary>
        internal int GetProgressBarValue()
        {
            return myUserControl.getProgressBar().Value;
        }

        internal int GetProgressBarMaximum()
        {
            return myUserControl.getProgressBar().Maximum;
        }

        /// <summary>
        /// Builds only the permanent parts: the left picture panel and the lower button strip. The
        /// middle and upper panels are added later by the Activate methods. The "(default)" texts
        /// are replaced from resources in StateWelcomeScreen.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Gui));

            btnNext = new Button();
            panelLower = new Panel();
            btnBack = new Button();
            btnCancel = new Button();
            panelLeft = new Panel();
            pictureBoxLeft = new PictureBox();

            panelLower.SuspendLayout();
            panelLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBoxLeft)).BeginInit();
            SuspendLayout();

            // btnNext
            btnNext.Location = new System.Drawing.Point(345, 9);
            btnNext.Name = "btnNext";
            btnNext.Size = new System.Drawing.Size(95, 30);
            btnNext.TabIndex = 0;
            btnNext.Text = "Next (default)";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += new EventHandler(btnNext_Click);

            // panelLower
            panelLower.BorderStyle = BorderStyle.FixedSingle;
            panelLower.Controls.Add(btnBack);
            panelLower.Controls.Add(btnCancel);
            panelLower.Controls.Add(btnNext);
            panelLower.Location = new System.Drawing.Point(0, 315);
            panelLower.Name = "panelLower";
            panelLower.Size = new System.Drawing.Size(569, 54);
            panelLower.TabIndex = 2;

            // btnBack
            btnBack.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            btnBack.Location = new System.Drawing.Point(244, 9);
            btnBack.Name = "btnBack";
            btnBack.Size = new System.Drawing.Size(95, 30);
            btnBack.TabIndex = 2;
            btnBack.Text = "Back (default)";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += new EventHandler(btnBack_Click);

            // btnCancel
            btnCancel.Location = new System.Drawing.Point(446, 9);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(93, 30);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel (default)";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            // panelLeft
            panelLeft.BackColor = SystemColors.ControlDark;
            panelLeft.BorderStyle = BorderStyle.FixedSingle;
            panelLeft.Controls.Add(pictureBoxLeft);
            panelLeft.Location = new System.Drawing.Point(0, 0);
            panelLeft.Name = "panelLeft";
            panelLeft.Size = new System.Drawing.Size(182, 315);
            panelLeft.TabIndex = 3;

            // pictureBoxLeft
            pictureBoxLeft.ErrorImage = null;
            pictureBoxLeft.Image = Resources.InstallWelcome_Left;
            pictureBoxLeft.InitialImage = null;
            pictureBoxLeft.Location = new System.Drawing.Point(0, 0);
            pictureBoxLeft.Name = "pictureBoxLeft";
            pictureBoxLeft.Size = new System.Drawing.Size(182, 317);
            pictureBoxLeft.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBoxLeft.TabIndex = 0;
            pictureBoxLeft.TabStop = false;

            // Gui
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(568, 369);
            Controls.Add(panelLeft);
            Controls.Add(panelLower);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "Gui";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "MelviRex (default)";
            panelLower.ResumeLayout(false);
            panelLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(pictureBoxLeft)).EndInit();
            ResumeLayout(false);
        }
    }
}
