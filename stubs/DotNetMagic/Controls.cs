// Stand-in for the Crownwood DotNetMagic wizard controls (Crownwood.DotNetMagic.Controls): Status, TabPage,
// WizardPage and WizardControl, written as plain Windows Forms controls with only the members that the package
// and the host use. A WizardControl shows a header (title, sub title, picture), the selected page and a trailer
// with the Back, Next, Finish and Cancel buttons; selecting a page raises that page's Enter event.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
    /// <summary>Three-state switch of a wizard button. On/Active and Off/Disable are the spellings that callers use for Yes and No.</summary>
    public enum Status
    {
        Default,
        Yes,
        No,
        On = Yes,
        Off = No,
        Active = Yes,
        Disable = No
    }

    /// <summary>A page of a tab or wizard control.</summary>
    public partial class TabPage : Panel
    {
        public enum Property { Title, ToolTip, Selected }

        public delegate void PropChangeHandler(TabPage page, Property prop, object oldValue);

        public event PropChangeHandler PropertyChanged;

        private string title = "";
        private string toolTip = "";
        private bool selected;

        public string Title { get { return title; } set { string old = title; title = value; OnPropertyChanged(Property.Title, old); } }
        public string ToolTip { get { return toolTip; } set { string old = toolTip; toolTip = value; OnPropertyChanged(Property.ToolTip, old); } }
        public bool Selected { get { return selected; } set { bool old = selected; selected = value; OnPropertyChanged(Property.Selected, old); } }
        public Color InactiveBackColor { get; set; }
        public Color InactiveTextBackColor { get; set; }
        public Color InactiveTextColor { get; set; }
        public Color SelectBackColor { get; set; }
        public Color SelectTextBackColor { get; set; }
        public Color SelectTextColor { get; set; }

        protected virtual void OnPropertyChanged(Property prop, object oldValue)
        {
            if (PropertyChanged != null) PropertyChanged(this, prop, oldValue);
        }
    }

    /// <summary>A page of a WizardControl, with the caption and sub title shown in the wizard's header.</summary>
    public partial class WizardPage : TabPage
    {
        private string captionTitle = "";
        private string subTitle = "";

        public string CaptionTitle { get { return captionTitle; } set { captionTitle = value; if (Owner != null) Owner.UpdateHeader(); } }
        public string SubTitle { get { return subTitle; } set { subTitle = value; if (Owner != null) Owner.UpdateHeader(); } }
        public bool FullPage { get; set; }

        internal WizardControl Owner;

        private bool entering;

        /// <summary>Raised by the wizard control when it makes this page the selected one.</summary>
        internal void RaiseEnter()
        {
            entering = true;
            try { OnEnter(EventArgs.Empty); }
            finally { entering = false; }
        }

        /// <summary>Enter means "this page was selected": focus moving inside the page doesn't raise it again.</summary>
        protected override void OnEnter(EventArgs e)
        {
            if (entering) base.OnEnter(e);
        }
    }

    /// <summary>The ordered pages of a WizardControl.</summary>
    public partial class WizardPageCollection : CollectionBase
    {
        private readonly WizardControl owner;

        internal WizardPageCollection(WizardControl owner) { this.owner = owner; }

        public WizardPage this[int index] { get { return (WizardPage)List[index]; } }

        public int Add(WizardPage page) { return List.Add(page); }

        public void AddRange(WizardPage[] pages)
        {
            foreach (WizardPage page in pages) Add(page);
        }

        public int IndexOf(WizardPage page) { return List.IndexOf(page); }

        protected override void OnInsertComplete(int index, object value) { owner.PageAdded((WizardPage)value); }
        protected override void OnRemoveComplete(int index, object value) { owner.PageRemoved((WizardPage)value, index); }
        protected override void OnClear()
        {
            foreach (WizardPage page in InnerList) owner.PageRemoved(page, -1);
        }
        protected override void OnClearComplete() { owner.PagesCleared(); }
    }

    /// <summary>A wizard: header, the selected page, and a trailer with the navigation buttons.</summary>
    public partial class WizardControl : UserControl
    {
        public event CancelEventHandler NextClick;
        public event CancelEventHandler BackClick;
        public event EventHandler FinishClick;
        public event EventHandler CancelClick;

        private readonly Panel headerPanel = new Panel();
        private readonly Panel trailerPanel = new Panel();
        private readonly Panel pagePanel = new Panel();
        private readonly Label titleLabel = new Label();
        private readonly Label subTitleLabel = new Label();
        private readonly PictureBox pictureBox = new PictureBox();
        private readonly Button backButton = new Button();
        private readonly Button nextButton = new Button();
        private readonly Button finishButton = new Button();
        private readonly Button cancelButton = new Button();
        private readonly WizardPageCollection wizardPages;
        private int selectedIndex = -1;
        private string title = "";
        private Status showBackButton, showNextButton, showFinishButton, showCancelButton;
        private Status enableBackButton, enableNextButton, enableFinishButton, enableCancelButton;

        public WizardControl()
        {
            wizardPages = new WizardPageCollection(this);

            headerPanel.Dock = DockStyle.Top;
            headerPanel.Height = 56;
            headerPanel.BackColor = SystemColors.Window;
            pictureBox.Dock = DockStyle.Right;
            pictureBox.Size = new Size(64, 32);
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            titleLabel.Dock = DockStyle.Top;
            titleLabel.Font = new Font(Font, FontStyle.Bold);
            titleLabel.Height = 24;
            subTitleLabel.Dock = DockStyle.Fill;
            headerPanel.Controls.Add(subTitleLabel);
            headerPanel.Controls.Add(titleLabel);
            headerPanel.Controls.Add(pictureBox);

            trailerPanel.Dock = DockStyle.Bottom;
            trailerPanel.Height = 40;
            Button[] buttons = new Button[] { cancelButton, finishButton, nextButton, backButton };
            string[] texts = new string[] { "Cancel", "Finish", "Next >", "< Back" };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Text = texts[i];
                buttons[i].Size = new Size(75, 23);
                trailerPanel.Controls.Add(buttons[i]);
            }
            backButton.Click += delegate { OnBackClick(); };
            nextButton.Click += delegate { OnNextClick(); };
            finishButton.Click += delegate { if (FinishClick != null) FinishClick(this, EventArgs.Empty); };
            cancelButton.Click += delegate { if (CancelClick != null) CancelClick(this, EventArgs.Empty); };
            trailerPanel.Layout += delegate { LayoutButtons(); };

            pagePanel.Dock = DockStyle.Fill;
            Controls.Add(pagePanel);
            Controls.Add(trailerPanel);
            Controls.Add(headerPanel);
            LayoutButtons();
        }

        public Panel HeaderPanel { get { return headerPanel; } }
        public Panel TrailerPanel { get { return trailerPanel; } }
        public Button BackButton { get { return backButton; } }
        public Button NextButton { get { return nextButton; } }
        public Button FinishButton { get { return finishButton; } }
        public Button CancelButton { get { return cancelButton; } }
        public WizardPageCollection WizardPages { get { return wizardPages; } }
        public Image Picture { get { return pictureBox.Image; } set { pictureBox.Image = value; } }

        public string Title { get { return title; } set { title = value; UpdateHeader(); } }

        public WizardPage SelectedPage { get { return selectedIndex >= 0 && selectedIndex < wizardPages.Count ? wizardPages[selectedIndex] : null; } }

        /// <summary>The index of the shown page; setting it shows that page and raises its Enter event.</summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < 0 || value >= wizardPages.Count) return;
                WizardPage old = SelectedPage;
                selectedIndex = value;
                WizardPage page = wizardPages[value];
                if (old != null && old != page)
                {
                    old.Visible = false;
                    old.Selected = false;
                }
                page.Selected = true;
                page.Visible = true;
                page.BringToFront();
                UpdateHeader();
                UpdateButtons();
                page.RaiseEnter();
            }
        }

        public Status ShowBackButton { get { return showBackButton; } set { showBackButton = value; UpdateButtons(); } }
        public Status ShowNextButton { get { return showNextButton; } set { showNextButton = value; UpdateButtons(); } }
        public Status ShowFinishButton { get { return showFinishButton; } set { showFinishButton = value; UpdateButtons(); } }
        public Status ShowCancelButton { get { return showCancelButton; } set { showCancelButton = value; UpdateButtons(); } }
        public Status EnableBackButton { get { return enableBackButton; } set { enableBackButton = value; UpdateButtons(); } }
        public Status EnableNextButton { get { return enableNextButton; } set { enableNextButton = value; UpdateButtons(); } }
        public Status EnableFinishButton { get { return enableFinishButton; } set { enableFinishButton = value; UpdateButtons(); } }
        public Status EnableCancelButton { get { return enableCancelButton; } set { enableCancelButton = value; UpdateButtons(); } }

        /// <summary>When the wizard is shown, the selected page is the one shown.</summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && SelectedPage != null) SelectedPage.Visible = true;
        }

        internal void PageAdded(WizardPage page)
        {
            page.Owner = this;
            page.Visible = false;
            page.Dock = DockStyle.Fill;
            pagePanel.Controls.Add(page);
            if (selectedIndex < 0)
            {
                // The first page added becomes the shown one, without an Enter (nothing has been entered yet).
                selectedIndex = wizardPages.IndexOf(page);
                page.Visible = true;
            }
            UpdateHeader();
            UpdateButtons();
        }

        internal void PageRemoved(WizardPage page, int index)
        {
            if (page.Owner == this) page.Owner = null;
            if (page.Parent == pagePanel) pagePanel.Controls.Remove(page);
            if (index >= 0 && index == selectedIndex) selectedIndex = -1;
            else if (index >= 0 && index < selectedIndex) selectedIndex--;
        }

        internal void PagesCleared() { selectedIndex = -1; }

        private void OnNextClick()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (NextClick != null) NextClick(this, e);
            if (!e.Cancel && selectedIndex < wizardPages.Count - 1) SelectedIndex = selectedIndex + 1;
        }

        private void OnBackClick()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (BackClick != null) BackClick(this, e);
            if (!e.Cancel && selectedIndex > 0) SelectedIndex = selectedIndex - 1;
        }

        internal void UpdateHeader()
        {
            WizardPage page = SelectedPage;
            titleLabel.Text = page != null && !string.IsNullOrEmpty(page.CaptionTitle) ? page.CaptionTitle : title;
            subTitleLabel.Text = page != null ? page.SubTitle : "";
        }

        private static bool Apply(Status status, bool byDefault)
        {
            return status == Status.Default ? byDefault : status == Status.Yes;
        }

        private void UpdateButtons()
        {
            bool first = selectedIndex <= 0;
            bool last = selectedIndex >= wizardPages.Count - 1;
            backButton.Visible = Apply(showBackButton, true);
            nextButton.Visible = Apply(showNextButton, true);
            finishButton.Visible = Apply(showFinishButton, true);
            cancelButton.Visible = Apply(showCancelButton, true);
            backButton.Enabled = Apply(enableBackButton, !first);
            nextButton.Enabled = Apply(enableNextButton, !last);
            finishButton.Enabled = Apply(enableFinishButton, last);
            cancelButton.Enabled = Apply(enableCancelButton, true);
        }

        private void LayoutButtons()
        {
            int x = trailerPanel.Width - 8;
            foreach (Button b in new Button[] { cancelButton, finishButton, nextButton, backButton })
            {
                x -= b.Width;
                b.Location = new Point(x, (trailerPanel.Height - b.Height) / 2);
                x -= 6;
            }
        }
    }
}
