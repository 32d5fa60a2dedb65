/*
 * Shows a progress window while an operation runs. ProgressDialog pairs the window with the form
 * that should own it. ProgressIndication sets the caption and texts and shows the window as soon
 * as it is constructed. After that, a timer thread calls UpdateIndication, which hands each bar
 * step to the window's thread through BeginInvoke and keeps at most one such step queued at a
 * time. StopIndication fills the bar and shows the final texts, and ExitIndication closes the
 * window; both do nothing once the window is disposed, for example after the user pressed Close.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DRAVEVIO.PCM.COUGAR.ConfigurationWizard
{
    /// <summary>
    /// Window of the progress indication: caption, header, text, progress bar and a Close button.
    /// </summary>
    public class ProgressDialogUI : Form
    {
        /// <summary>
        /// Signature of the ev_CloseForm handlers; they take no arguments.
        /// </summary>
        public delegate void closeForm();

        /// <summary>
        /// Raised when the user closes the window with its Close button.
        /// </summary>
        public event closeForm ev_CloseForm;

        private Label lblHeader = new Label();
        private Label lblText = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private Button btn_Close = new Button();

        public ProgressDialogUI()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(360, 130);
            this.lblHeader.Location = new Point(12, 10);
            this.lblHeader.Size = new Size(336, 20);
            this.lblHeader.Font = new Font(this.Font, FontStyle.Bold);
            this.lblText.Location = new Point(12, 34);
            this.lblText.Size = new Size(336, 20);
            this.progressBar.Location = new Point(12, 60);
            this.progressBar.Size = new Size(336, 18);
            this.btn_Close.Location = new Point(273, 94);
            this.btn_Close.Size = new Size(75, 23);
            this.btn_Close.Text = ConfigWizard_Res.ProgressDialog_btn_Close;
            this.btn_Close.Click += new EventHandler(btn_Close_Click);
            this.Controls.AddRange(new Control[] { lblHeader, lblText, progressBar, btn_Close });
        }

        internal void SetTexts(string header, string text)
        {
            lblHeader.Text = header;
            lblText.Text = text;
        }

        internal void Step(int step)
        {
            // Wraps instead of running past the end: the value is taken modulo Maximum + 1, so it
            // stays in 0..Maximum and the setter never gets an out-of-range value. With the
            // default Maximum of 100, a value of 95 and a step of 10 give 105 % 101 = 4.
            progressBar.Value = (progressBar.Value + step) % (progressBar.Maximum + 1);
        }

        internal void Complete()
        {
            // Used by StopIndication so that a finished operation always shows a full bar,
            // whatever position the wrapping steps had reached.
            progressBar.Value = progressBar.Maximum;
        }

        private void btn_Close_Click(object sender, EventArgs e)
        {
            // The window is closed first, so handlers of ev_CloseForm run after it is already
            // gone.
            Close();
            if (ev_CloseForm != null)
                ev_CloseForm();
        }
    }

    /// <summary>
    /// The progress window of an operation and the form that owns it.
    /// </summary>
    public class ProgressDialog
    {
        public ProgressDialogUI m_ProgressDialogUI;
        internal Form owner;

        public ProgressDialog(Form owner)
        {
            this.owner = owner;
            this.m_ProgressDialogUI = new ProgressDialogUI();
        }
    }

    /// <summary>
    /// Shows a progress window while an operation runs: a timer calls UpdateIndication, the operation ends it
    /// with StopIndication (final header and text) and ExitIndication (closes the window).
    /// </summary>
    public class ProgressIndication
    {
        public ProgressDialog _progress;
        private int step;
        private int pending;

        public ProgressIndication(ref ProgressDialog progress, int step, string caption, string header, string text)
        {
            this._progress = progress;
            this.step = step;
            ProgressDialogUI ui = progress.m_ProgressDialogUI;
            ui.Text = caption;
            ui.SetTexts(header, text);
            // A hidden owner is not used; the window is then shown without an owner.
            if (progress.owner != null && progress.owner.Visible)
                ui.Show(progress.owner);
            else
                ui.Show();
            // Paints the texts at once, before the caller goes on with its own work on this
            // thread.
            ui.Refresh();
        }

        /// <summary>
        /// Advances the progress bar; called by a timer on another thread.
        /// </summary>
        public void UpdateIndication(object state)
        {
            ProgressDialogUI ui = _progress.m_ProgressDialogUI;
            // Exchange returns the previous flag. A 1 means a step is still queued on the window
            // thread, so this tick is dropped instead of piling more invokes into the message
            // queue.
            if (Interlocked.Exchange(ref pending, 1) == 1)
                return;
            try
            {
                // BeginInvoke needs a window handle. The queued delegate clears the flag before
                // stepping and checks IsDisposed again, because the window can close between
                // queuing and running.
                if (ui.IsHandleCreated && !ui.IsDisposed)
                    ui.BeginInvoke(new MethodInvoker(delegate { pending = 0; if (!ui.IsDisposed) ui.Step(step); }));
                else
                    pending = 0;
            }
            catch (InvalidOperationException)
            {
                // BeginInvoke can still throw if the handle goes away after the check; clearing
                // the flag lets later ticks try again.
                pending = 0;
            }
        }

        public void StopIndication(string header, string text)
        {
            ProgressDialogUI ui = _progress.m_ProgressDialogUI;
            // The window may already have been closed by its Close button.
            if (ui.IsDisposed)
                return;
            ui.SetTexts(header, text);
            ui.Complete();
            ui.Refresh();
        }

        public void ExitIndication()
        {
            ProgressDialogUI ui = _progress.m_ProgressDialogUI;
            if (!ui.IsDisposed)
                ui.Close();
        }
    }
}
