/*
 * Shows a borderless splash or advertisement window on its own STA background thread, and lets
 * other threads update and close it through static methods that act on the single instance held in
 * ms_frmSplash. ShowSplashScreen starts the thread and blocks until the form's handle exists,
 * while ShowForm creates the form and runs its message loop. SetStatus and SetReferencePoint
 * record checkpoint times and step a completion fraction through values read from
 * SplashScreenXMLStorage, and StoreIncrements turns measured times back into stored fractions. The
 * one-second timer counts AdsSeconds down on lblTimer. Once CloseForm has made
 * m_dblOpacityIncrement non-positive, the timer stops itself and closes the form, which
 * FormClosing otherwise refuses.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace SplashScreen
{
	 public class SplashScreen : System.Windows.Forms.Form
	{
        /// <summary>
        /// These advertisement settings must be set before the form loads. AdsImage replaces the
        /// background in SplashScreen_Load, AdsUrl and AdsDlgManager are used on click,
        /// AdsDuringValidation chooses AdsLeft and AdsTop over centring, and AdsSeconds is counted
        /// down on lblTimer.
        /// </summary>
        public static System.Drawing.Image AdsImage;
        public static string AdsUrl;
        public static eValidator.SharedLib.WinForms.IDialogManager AdsDlgManager;
        public static bool AdsDuringValidation;
        public static int AdsTop;
        public static int AdsLeft;
        /// <summary>
        /// Counted down by one on each tick while it is non-negative; a negative value leaves
        /// lblTimer unchanged.
        /// </summary>
        public static int AdsSeconds;

        /// <summary>
        /// The single live instance, null before ShowForm runs and after CloseForm; while it is
        /// null every static setter returns without doing anything.
        /// </summary>
        private static SplashScreen ms_frmSplash = null;
        private static System.Threading.Thread ms_oThread = null;
        private System.Windows.Forms.Timer UpdateTimer;
        /// <summary>
        /// Used as the close signal: UpdateTimer_Tick closes the form once this is zero or less,
        /// and CloseForm sets it to the negated decrement, -0.08.
        /// </summary>
        private double m_dblOpacityIncrement = 0.05;
        private double m_dblOpacityDecrement = 0.08;
        /// <summary>
        /// One second, used both as the tick interval and as each poll sleep in ShowSplashScreen.
        /// </summary>
        private const int TIMER_INTERVAL = 1000;
        /// <summary>
        /// SetReferenceInternal copies the current fraction into m_dblLastCompletionFraction before
        /// replacing it, so the two always hold the latest two checkpoints.
        /// </summary>
        private double m_dblCompletionFraction = 0.0;
        private double m_dblLastCompletionFraction = 0.0;
        private double m_dblPBIncrementPerTimerInterval = 0.015;
        private string m_sStatus;
        private string m_sTimeRemaining;
        private System.Drawing.Rectangle m_rProgress;
        /// <summary>
        /// Filled by ReadIncrements and null when nothing is stored; in that case each checkpoint
        /// sets the fraction straight to 1.
        /// </summary>
        private System.Collections.ArrayList m_alPreviousCompletionFraction;
        /// <summary>
        /// Starts at 1, so the entry at position 0 of m_alPreviousCompletionFraction is never read.
        /// </summary>
        private int m_iIndex = 1;
        private System.DateTime m_dtStart;
        private int m_iActualTicks = 0;
        /// <summary>
        /// Milliseconds since m_dtStart at each checkpoint, in call order; StoreIncrements divides
        /// them by the total elapsed time.
        /// </summary>
        private System.Collections.ArrayList m_alActualTimes = new System.Collections.ArrayList();
        private bool m_bFirstLaunch = false;
        /// <summary>
        /// Makes the start time and the stored increments be taken only at the first checkpoint.
        /// </summary>
        private bool m_bDTSet = false;

        public SplashScreen()
		{
            InitializeComponent();
            Opacity = 1.0;
            // The timer starts here, but its ticks are delivered only once Application.Run pumps
            // messages on the splash thread.
            UpdateTimer.Interval = TIMER_INTERVAL;
            UpdateTimer.Start();
         // If the resource image fails to load, the error is ignored and the designer's background
         // image stays in place.
         try{
            this.BackgroundImage = eValidatorWorkstation.Properties.Resources.splashscreen_ZALVAVIA;
         }

         catch{}
		}

        //---------------------------------------------------
        public static void ShowSplashScreen()
        //---------------------------------------------------
        {
            // Make sure it's only launched once.
            if (ms_frmSplash != null)
                return;
            // The form runs on a separate thread with its own message loop. IsBackground keeps
            // that thread from holding the process open, and Windows Forms requires the STA
            // apartment.
            ms_oThread = new Thread(new ThreadStart(SplashScreen.ShowForm));
            ms_oThread.IsBackground = true;
            ms_oThread.SetApartmentState(ApartmentState.STA);
            ms_oThread.Start();
            // Blocks the caller in one-second steps until ShowForm has assigned the instance and
            // its window handle exists, so the static setters can be used as soon as this returns.
            while (ms_frmSplash == null || ms_frmSplash.IsHandleCreated == false)
            // Loop until the splash screen is created and its handle is created on the splash screen thread.
                System.Threading.Thread.Sleep(TIMER_INTERVAL);
        }

        //---------------------------------------------------
        public static void CloseForm()
        //---------------------------------------------------
        {
            // Does not close directly: it only makes the increment negative, and the splash
            // thread's next tick closes the form about a second later at most.
            if (ms_frmSplash != null && ms_frmSplash.IsDisposed == false)
                ms_frmSplash.m_dblOpacityIncrement = -ms_frmSplash.m_dblOpacityDecrement;
            // Clearing the statics lets ShowSplashScreen launch a new instance and makes SetStatus
            // and SetReferencePoint do nothing, while the old form finishes closing on its own
            // thread.
            ms_oThread = null;  // we do not need these any more.
            ms_frmSplash = null;
        }

        //---------------------------------------------------
        public static void SetStatus(string newStatus)
        //---------------------------------------------------
        {
            // Every plain status update also marks a checkpoint.
            SetStatus(newStatus, true);
        }

        //---------------------------------------------------
        public static void SetStatus(string newStatus, bool setReference)
        //---------------------------------------------------
        {
            if (ms_frmSplash == null)
                return;
            ms_frmSplash.m_sStatus = newStatus;
            // Passing false changes only the text and leaves the completion fraction where it is.
            if (setReference)
                ms_frmSplash.SetReferenceInternal();
        }

        //---------------------------------------------------
        public static void SetReferencePoint()
        //---------------------------------------------------
        {
            if (ms_frmSplash == null)
                return;
            ms_frmSplash.SetReferenceInternal();
        }

        //---------------------------------------------------
        private static void ShowForm()
        //---------------------------------------------------
        {
            // Assigned before Application.Run so that ShowSplashScreen's wait loop and
            // SplashScreen_Load can see it; Run blocks until the form closes.
            ms_frmSplash = new SplashScreen();
            Application.Run(ms_frmSplash);   // THE FORM
        }

        //---------------------------------------------------
        private void SetReferenceInternal()
        //---------------------------------------------------
        {
            // The first checkpoint fixes the start time and loads the stored increments, so all
            // later elapsed times are measured from it.
            if (m_bDTSet == false)
            {
                m_bDTSet = true;
                m_dtStart = System.DateTime.Now;
                ReadIncrements();
            }
            double dblActualTime = ElapsedMilliSeconds();
            m_alActualTimes.Add(dblActualTime);
            m_dblLastCompletionFraction = m_dblCompletionFraction;
            // Example with stored fractions [0.2, 0.5, 1.0]: the first checkpoint reads index 1
            // and sets 0.5, and the second reads index 2 and sets 1.0. Every later checkpoint
            // takes the else branch and sets 1, because m_iIndex is then 3.
            if ((m_alPreviousCompletionFraction != null) && (m_iIndex < m_alPreviousCompletionFraction.Count))
                m_dblCompletionFraction = (double)m_alPreviousCompletionFraction[m_iIndex++];
            else
                m_dblCompletionFraction = (m_iIndex > 0) ? 1 : 0;
        }

        //---------------------------------------------------
        private double ElapsedMilliSeconds()
        //---------------------------------------------------
        {
            System.TimeSpan tp = System.DateTime.Now.Subtract(m_dtStart);
            return tp.TotalMilliseconds;
        }

        //---------------------------------------------------
        private void ReadIncrements()
        //---------------------------------------------------
        {
            // A missing or unparsable interval falls back to 0.0015 per tick. Parsing uses the
            // invariant culture, which is also how StoreIncrements writes the value.
            string sInterval = SplashScreenXMLStorage.Interval;

            double interval;
            if (double.TryParse(sInterval, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out interval))
                m_dblPBIncrementPerTimerInterval = interval;
            else
                m_dblPBIncrementPerTimerInterval = 0.0015;

            string sPercents = SplashScreenXMLStorage.Percents;
            if (sPercents != "")
            {
                // Split() with no arguments splits on whitespace, so the trailing space that
                // StoreIncrements writes yields an empty last entry, which fails to parse and
                // becomes 1.0; "0.2 0.5 " loads as [0.2, 0.5, 1.0].
                string[] sValues = sPercents.Split();
                m_alPreviousCompletionFraction = new ArrayList();
                for (int i = 0; i < sValues.Length; i++)
                {
                    double percent;
                    if (double.TryParse(sValues[i], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out percent))
                        m_alPreviousCompletionFraction.Add(percent);
                    else
                        m_alPreviousCompletionFraction.Add(1.0);
                }
            }
            else
            {
                // Having no stored fractions marks a first launch and clears the time-remaining
                // text.
                m_bFirstLaunch = true;
                m_sTimeRemaining = "";
            }
        }

        //---------------------------------------------------
        private void StoreIncrements()
        //---------------------------------------------------
        {
            string sTimes = "";

            // Each checkpoint time is written as a fraction of the time elapsed at this call;
            // checkpoints at 200 and 500 ms with 1000 ms elapsed give "0.2 0.5 ".
            double dblEllapsedMilliSeconds = ElapsedMilliSeconds();
            for (int i = 0; i < m_alActualTimes.Count; i++)
            {
                sTimes += ((double)m_alActualTimes[i] / dblEllapsedMilliSeconds).ToString("0.####", System.Globalization.NumberFormatInfo.InvariantInfo) + " ";
            }
            SplashScreenXMLStorage.Percents = sTimes;
            // The per-tick increment is the reciprocal of the tick count. For example, 40 ticks
            // give 0.025, which is written as ".025000" because the leading # drops the zero.
            m_dblPBIncrementPerTimerInterval = 1.0 / m_iActualTicks;
            SplashScreenXMLStorage.Interval = m_dblPBIncrementPerTimerInterval.ToString("#.000000", System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        //---------------------------------------------------
        public static SplashScreen GetSplashScreen()
        //---------------------------------------------------
        {
            // Returns null when no splash screen is showing, including after CloseForm.
            return ms_frmSplash;
        }

        //--------------------------------------------------------------
        private void SplashScreen_Load(object sender, System.EventArgs e)
        //--------------------------------------------------------------
        {

            // ms_frmSplash is this same instance here, since ShowForm assigns it before
            // Application.Run raises Load.
            if (AdsImage != null)
                ms_frmSplash.BackgroundImage = AdsImage;
            // Sizing the client area to the image replaces the designer's fixed 512 by 383 size.
            // Because the start position is Manual, the Location values set below are used as
            // given.
            ClientSize = BackgroundImage.Size;
            StartPosition = FormStartPosition.Manual;

            // The form is placed on the screen under the mouse pointer, so with several monitors
            // the splash follows the cursor.
            Screen currentScreen = Screen.FromPoint(Cursor.Position);
            this.Location = currentScreen.Bounds.Location;

            if (!AdsDuringValidation)
            {
                // Centres the form on that screen; a 1920 by 1080 screen at origin 0,0 and a 512
                // by 383 form give Left 704 and Top 349.
                this.Left = currentScreen.Bounds.Left + currentScreen.Bounds.Width / 2 - this.Width / 2;
                this.Top = currentScreen.Bounds.Top + currentScreen.Bounds.Height / 2 - this.Height / 2;
            }
            else
            {
                // AdsLeft and AdsTop are absolute desktop coordinates and do not depend on the
                // screen picked above.
                this.Left = AdsLeft;
                this.Top = AdsTop;
            }
        }

        //---------------------------------------------------
        private void UpdateTimer_Tick(object sender, System.EventArgs e)
        //---------------------------------------------------
        {
            // Shows the current value and then decrements it, so an AdsSeconds of 3 displays 3, 2,
            // 1 and 0 on four ticks and then stops updating.
            if (AdsSeconds >= 0)
                lblTimer.Text = AdsSeconds--.ToString();

            // Nothing happens while the increment is positive; only the negative value set by
            // CloseForm reaches the close branch.
            if (m_dblOpacityIncrement > 0)
            {
            }
            else
            {
                // The timer must be stopped before Close, because SplashScreen_FormClosing cancels
                // any close while the timer is enabled.
                UpdateTimer.Stop();
                this.Close();
            }
        }

        //--------------------------------------------------------------
        private void SplashScreen_DoubleClick(object sender, System.EventArgs e)
        //--------------------------------------------------------------
        {
            // A double click closes the splash the same way a CloseForm call does; Windows Forms
            // raises Click first, so an ad URL is opened as well.
            CloseForm();
        }

        //--------------------------------------------------------------
        private void SplashScreen_Click(object sender, System.EventArgs e)
        //--------------------------------------------------------------
        {
            // Only an ad with a URL reacts to a click; the URL is opened through UrlUtility with
            // the program's allowed browser list and dialog manager.
            if (!string.IsNullOrEmpty(AdsUrl)) 
            {
                eValidator.SharedLib.WinForms.Utilities.UrlUtility.OpenInDefaultBrowser(AdsUrl, eValidatorWorkstation.Util.AllowedBrowsers, AdsDlgManager);
            }
        }

        //--------------------------------------------------------------
        private void SplashScreen_MouseEnter(object sender, System.EventArgs e)
        //--------------------------------------------------------------
        {
            // The hand cursor appears over the whole form whether or not AdsUrl is set.
            this.Cursor = Cursors.Hand;
        }

        //--------------------------------------------------------------
        private void SplashScreen_MouseLeave(object sender, System.EventArgs e)
        //--------------------------------------------------------------
        {
            this.Cursor = Cursors.Default;
        }

        //--------------------------------------------------------------
        private void SplashScreen_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        //--------------------------------------------------------------
        {
            // Closing by any other means is refused until UpdateTimer_Tick has stopped the timer.
            e.Cancel = UpdateTimer.Enabled;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.lblTimer = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // UpdateTimer
            // 
            this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
            // 
            // lblTimer
            // 
            this.lblTimer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTimer.AutoSize = true;
            this.lblTimer.BackColor = System.Drawing.Color.Transparent;
            this.lblTimer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimer.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.lblTimer.Location = new System.Drawing.Point(482, 356);
            this.lblTimer.Name = "lblTimer";
            this.lblTimer.Size = new System.Drawing.Size(0, 18);
            this.lblTimer.TabIndex = 0;
            // 
            // SplashScreen
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.LightGray;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(512, 383);
            this.Controls.Add(this.lblTimer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SplashScreen";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SplashScreen_FormClosing);
            this.Load += new System.EventHandler(this.SplashScreen_Load);
            this.Click += new System.EventHandler(this.SplashScreen_Click);
            this.DoubleClick += new System.EventHandler(this.SplashScreen_DoubleClick);
            this.MouseEnter += new System.EventHandler(this.SplashScreen_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.SplashScreen_MouseLeave);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTimer;
    }
}
