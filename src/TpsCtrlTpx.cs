/*
 * Shows controller program output and operator prompts in a tabbed operator window: one shared log
 * tab plus one tab per controller task, each tab swapping its own panel into a common host area.
 * Instruction events from the Tpx object are handled one at a time under a mutex and passed with
 * Invoke to the control's thread. Write and print events are the exception: they are queued and
 * drained in batches from OnPaint or before a prompt opens. Each task tab keeps three bounded
 * logs, one per execution level, and builds a prompt panel (keys, number, tune, string, list,
 * wait) for each request. When the operator answers, the panel raises Answered, and the tab turns
 * the answer into the event's SetAnswer call, removes itself and disposes the panel. Reflector
 * messages carry focus blocking, blink state and answers given in other views.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using static DRAVEVIO.Robotics.Dcl.Rapid.Tpx;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using PictureBox = System.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    #region TpsCtrlTpx

    // TpsCtrlTpx
    internal class TpsCtrlTpx : TpsControl
    {
        #region Constants

        /// <summary>
        /// Layout unit for the tab strip. Each tab slot is BUTTON_WIDTH + BUTTON_OFFSET = 90 px,
        /// and 8 * BUTTON_WIDTH = 640 px is the width of the control and of every panel. The same
        /// 80 is also reused as the string length limit in TaskReadStr and as a label y position in
        /// TaskReadTune.
        /// </summary>
        private const int BUTTON_WIDTH = 80;
        /// <summary>
        /// Height of an unpressed tab. A pressed tab grows by 5 px to 35 px, and tab captions are
        /// centred vertically within these 30 px.
        /// </summary>
        private const int BUTTON_HEIGHT = 30;
        private const int BUTTON_OFFSET = 10;

        internal const string TPABORT = "TPAbort";
        internal const string TPWRITE = "TPWrite";
        internal const string TPPRINT = "TPPrint";
        internal const string TPREADFK = "TPReadFK";
        internal const string TPREADNUM = "TPReadNum";
        internal const string TPREADDNUM = "TPReadDnum";
        internal const string TPREADSTR = "TPReadStr";
        internal const string TPERASE = "TPErase";
        internal const string TPSHOW = "TPShow";
        internal const string TPWAITAI = "WaitAI";
        internal const string TPWAITAO = "WaitAO";
        internal const string TPWAITDI = "WaitDI";
        internal const string TPWAITDO = "WaitDO";
        internal const string TPWAITGI = "WaitGI";
        internal const string TPWAITGO = "WaitGO";
        internal const string TPWAITUNTIL = "WaitUntil";
        internal const string UIMSGWRITE = "UIMsgWrite";
        internal const string IMESSAGEBOX = "IMessageBox";
        internal const string INUMENTRY = "INumEntry";
        internal const string IDNUMENTRY = "IDnumEntry";
        internal const string INUMTUNE = "INumTune";
        internal const string IDNUMTUNE = "IDnumTune";
        internal const string IALPHAENTRY = "IAlphaEntry";
        internal const string ILISTVIEW = "IListView";

        #endregion Constants

        #region Members

        /// <summary>
        /// Raised for the host. GiveMeFocus asks for the window to come forward and is filtered by
        /// OnGiveMeFocus. TpCompleted follows a cancel, TpText follows a logged write, and CloseMe
        /// follows TPShow with TP_LATEST.
        /// </summary>
        public event TpxEventHandler GiveMeFocus;
        public event TpxEventHandler TpCompleted;
        public event TpxEventHandler TpText;
        public event TpxEventHandler CloseMe;

        /// <summary>
        /// Instructions whose focus requests are suppressed while _blockAutoFocus is set; focus
        /// requests for any other instruction still go through, see OnGiveMeFocus.
        /// </summary>
        private readonly List<string> _blockingInstructions = new List<string> { TPREADFK, TPWRITE, TPPRINT, IMESSAGEBOX, ILISTVIEW };
        
        /// <summary>
        /// _pnlButtons holds the tab strip with the common tab at index 0. _pnlLink draws the
        /// connector line to the selected tab. _pnlPanels hosts at most one panel, the pressed
        /// tab's.
        /// </summary>
        private TpsControl _pnlButtons;
        private TpsControl _pnlLink;
        private TpsControl _pnlPanels;
        /// <summary>
        /// The all-tasks tab: it owns the TaskWrite log panel, is the first tab added to the strip
        /// and is keyed in _buttonMsgs by its localized label.
        /// </summary>
        private TaskButton _commonButton;

        private TpsControl _pbPanel;
        private OffsetButton _btLeft;
        private OffsetButton _btRight;
        /// <summary>
        /// Scroll position of the tab strip in slots. 0 means unscrolled and negative values move
        /// the strip left, so -2 shows tab 2 first. The arrows, EnsureVisible and the link line all
        /// read it.
        /// </summary>
        private int _offsetIndex;

        private TpsResourceManager _tpsRM;
        internal Font _tpxFont;
        internal Font _tpxFontHeader;
        private Brush _brush;

        /// <summary>
        /// Maps a task name to its TaskButton, plus the common button under its localized label;
        /// event dispatch looks tabs up here by e.TaskName.
        /// </summary>
        private Hashtable _buttonMsgs;
        /// <summary>
        /// Pending TPWrite/TPPrint events waiting to be copied into the common log, capped at
        /// MAXTPWRITEITEMS so a burst keeps only the newest 11.
        /// </summary>
        private MessageQueue _messages;
        private Tpx _dclTpx;
        /// <summary>
        /// _blockAutoFocus is set and cleared by reflector messages. _blockTPWrite hides the log
        /// list and stops write events from raising TpText or taking focus. _blockTPTaskName drops
        /// the task prefix from new log rows. The last two are toggled from the TaskWrite menu.
        /// </summary>
        private bool _blockAutoFocus;
        private bool _blockTPWrite;
        private bool _blockTPTaskName;
        /// <summary>
        /// Serializes TPxEvent so that events are handled one at a time, in the order they acquire
        /// it; it is created unowned.
        /// </summary>
        private Mutex _attendFIFO;
        /// <summary>
        /// Index in _pnlButtons of the pressed tab, -1 before the first press; it places the end of
        /// the link line.
        /// </summary>
        private int _selectedIndex;

        /// <summary>
        /// Invariant format used to parse and format numeric answers and limits, so '.' is the
        /// decimal separator whatever the device culture.
        /// </summary>
        internal static NumberFormatInfo NFI_US;

        private ITafSite _itafSite;

        #endregion Members

        #region Construction

        /// <summary>
        /// Sets NFI_US once for the type; a failure is passed to ExceptionHelp.
        /// </summary>
        static TpsCtrlTpx()
        {
            try
            {
                NFI_US = NumberFormatInfo.InvariantInfo;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("TpsCtrlTpx", "TpsCtrlTpx", e);
            }
        }

        /// <summary>
        /// Builds the UI, creates the common tab plus one tab per controller task, shows the common
        /// tab and subscribes to instruction and reflector events. The order matters: the queue and
        /// the mutex exist before TpxEvent is subscribed, because TPxEvent uses both as soon as an
        /// event arrives. TakeFocus and OpenUIShow call through the site, so they need a non-null
        /// tafSite.
        /// </summary>
        public TpsCtrlTpx(object tafSite)
        {
            try
            {
                if (tafSite != null)
                {
                    _itafSite = (ITafSite)tafSite;
                }
                // Outside Windows CE, CreateControl is found by reflection and invoked. This
                // creates the window handle that the Invoke calls in TPxEvent depend on.
                if (Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    MethodInfo createControl = GetType().GetMethod("CreateControl");
                    if (createControl != null)
                    {
                        createControl.Invoke(this, null);
                    }
                }
                _tpsRM = new TpsResourceManager();
                _tpxFont = new Font("Courier New", 12f, FontStyle.Bold);
                _tpxFontHeader = new Font("Courier New", 14f, FontStyle.Bold);
                InitializeComponent();
                _dclTpx = new Tpx();
                // The task list is read once here, so tabs exist only for the tasks listed at
                // construction; the temporary object is disposed right after.
                using (DRAVEVIO.Robotics.Dcl.Rapid.Rapid rapid = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid())
                {
                    TaskInfo[] tasks = rapid.Tasks;
                    _buttonMsgs = new Hashtable();
                    _commonButton = new TaskButton(this, null, _tpsRM);
                    _commonButton.MouseDown += new MouseEventHandler(Button_MouseDown);
                    // Hashtable.Add throws on a duplicate key, so a task name equal to the common
                    // tab's label would end construction in the generic catch.
                    _buttonMsgs.Add(_commonButton.TaskName, _commonButton);
                    for (int i = 0; i < tasks.Length; i++)
                    {
                        TaskButton button = new TaskButton(this, tasks[i], _tpsRM);
                        button.MouseDown += new MouseEventHandler(Button_MouseDown);
                        _buttonMsgs.Add(button.TaskName, button);
                    }
                }
                // The strip width leaves room for one more slot than there are buttons. With 3
                // tasks, 4 buttons give (4 + 1) * 90 + 10 = 460 px. ShowButton and UpdateArrows
                // divide this width by 90 to get the slot count.
                _pnlButtons.Width = (_buttonMsgs.Count + 1) * (BUTTON_WIDTH + BUTTON_OFFSET) + BUTTON_OFFSET;
                _selectedIndex = -1;
                // Adds the common tab at index 0 and presses it through EnsureVisible, so its log
                // panel is the first content of _pnlPanels; that press sets _selectedIndex from
                // the -1 just assigned.
                ShowButton(_commonButton, true);
                _offsetIndex = 0;
                _attendFIFO = new Mutex(false);
                _messages = new MessageQueue(MessageQueue.MAXTPWRITEITEMS);
                _blockAutoFocus = false;
                _blockTPWrite = false;
                _blockTPTaskName = false;
                // From here instruction events can arrive; every field TPxEvent touches is already
                // set.
                _dclTpx.TpxEvent += new TpxEventHandler(TPxEvent);
                _brush = new SolidBrush(Color.Black);
                Text = _tpsRM.GetString("VIEWOPR_TXT_TAF_ABBMENU");
                // The link panel and both arrows overlap the strip's area, so they are raised
                // above it.
                _pnlLink.BringToFront();
                _btRight.BringToFront();
                _btLeft.BringToFront();
                ABBinit();

                TafReflectorEventHandler evt = new TafReflectorEventHandler(ReflectorMessage);
                // Listens for focus-blocking, refresh and blink messages; Dispose unsubscribes the
                // same categories.
                TafReflector.SubscribeCategory(null, evt, new string[] { "TPX_OP_MESSAGE_RESPONSE", "TASKBARFLASHBUTTON" });
                Name = "OPWnd";
            }
            catch (GeneralException ex)
            {
                // GeneralException is passed on through ReThrowException, other exceptions go to
                // GenerateException; most methods below follow this pattern.
                ExceptionHelp.ReThrowException(this, "TpsCtrlTpx", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlTpx", e);
            }
        }

        /// <summary>
        /// Lays out the fixed 640 x 390 control. The arrows are 44 px square at x 0 and 598, the
        /// strip and link panel start at x 45, a 4 px grey rule sits at y 44, and the 343 px panel
        /// host starts at y 47. Both arrows start hidden; UpdateArrows shows them when the strip
        /// overflows.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                Image image = _tpsRM.GetImage("TpsSmallScrollLeftWaterMark.gif");
                _btLeft = new OffsetButton(image, image, image);
                image = _tpsRM.GetImage("TpsSmallScrollRightWaterMark.gif");
                _btRight = new OffsetButton(image, image, image);
                _pnlButtons = new TpsControl();
                _pnlLink = new TpsControl();
                _pnlPanels = new TpsControl();
                _pbPanel = new TpsControl();

                _pnlButtons.Location = new Point(45, 0);
                _pnlButtons.Size = new Size(BUTTON_WIDTH * 8, 44);

                _pnlLink.Location = new Point(45, 0);
                _pnlLink.Size = new Size(550, 12);
                _pnlLink.Paint += new PaintEventHandler(PanelLink_Paint);

                _pnlPanels.Location = new Point(0, 47);
                _pnlPanels.Size = new Size(BUTTON_WIDTH * 8, 343);

                _btLeft.Location = new Point(0, 0);
                _btLeft.Size = new Size(44, 44);
                _btLeft.Visible = false;
                _btLeft.Click += new EventHandler(OffsetButton_Click);

                _btRight.Location = new Point(598, 0);
                _btRight.Size = new Size(44, 44);
                _btRight.Visible = false;
                _btRight.Click += new EventHandler(OffsetButton_Click);

                _pbPanel.Location = new Point(0, 44);
                _pbPanel.Size = new Size(641, 4);
                _pbPanel.BackColor = Color.DarkGray;

                Size = new Size(BUTTON_WIDTH * 8, 390);
                Controls.Add(_btLeft);
                Controls.Add(_btRight);
                Controls.Add(_pnlButtons);
                Controls.Add(_pnlLink);
                Controls.Add(_pnlPanels);
                Controls.Add(_pbPanel);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "InitializeComponent", e);
            }
        }

        /// <summary>
        /// Assigns fixed Name values to the arrows, the common tab and the three panels; the
        /// control itself is named at the end of the constructor.
        /// </summary>
        private void ABBinit()
        {
            _btLeft.Name = "OPWndLeftBtn";
            _btRight.Name = "OPWndRightBtn";
            _commonButton.Name = "OPWndComBtn";
            _pnlButtons.Name = "OPWndBtnPan";
            _pnlLink.Name = "OPWndLinkPan";
            _pnlPanels.Name = "OPWndPanPan";
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// True while any tab, the common one included, has an unanswered prompt. A tab sets its
        /// flag in LaunchTaskPanel and clears it in Ctrl_Answered, and the status bar blink is
        /// derived from this value.
        /// </summary>
        public bool UserInput
        {
            get
            {
                try
                {
                    foreach (TaskButton button in _buttonMsgs.Values)
                    {
                        if (button.UserInput)
                            return true;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_UserInput", e);
                }
                return false;
            }
        }

        /// <summary>
        /// Set while the task bar reports BLINKON; while it is true, Ctrl_Answered keeps the status
        /// bar from blinking.
        /// </summary>
        public bool BlinkBlocked { get; private set; }

        #endregion Properties

        #region Functions

        /// <summary>
        /// Handles reflector messages from other views. BLOCK FOCUS keeps prompts from taking
        /// focus. REFRESH OP lifts the block, restores blinking and selects the first task tab. An
        /// IMessageBox or IListView answer given elsewhere lifts the block again.
        /// </summary>
        private void ReflectorMessage(object sender, TafReflectionMessage message)
        {
            try
            {
                if (message.Category == "TPX_OP_MESSAGE_RESPONSE")
                {
                    if (message.Message == "BLOCK FOCUS")
                    {
                        _blockAutoFocus = true;
                    }
                    else if (message.Message == "REFRESH OP")
                    {
                        _blockAutoFocus = false;
                        BlinkBlocked = false;
                        // The status bar blinks only if some prompt still waits for input.
                        TpsCtrlStatusBar._ref._pnlOpWnd.Blink = UserInput;
                        // Index 0 is the common tab, so a count above 1 means at least one task
                        // tab is open; the first of them is scrolled into view and pressed.
                        if (_pnlButtons.Controls.Count > 1)
                        {
                            EnsureVisible(_pnlButtons.Controls[1] as TaskButton);
                        }
                    }
                    else if (message.Message == "IMESSAGEBOX ANSWER" || message.Message == "ILISTVIEW ANSWER")
                    {
                        _blockAutoFocus = false;
                    }
                }
                else if (message.Category == "TASKBARFLASHBUTTON")
                {
                    if (message.Message == "BLINKON")
                    {
                        BlinkBlocked = true;
                    }
                    else if (message.Message == "BLINKOFF")
                    {
                        BlinkBlocked = false;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ReflectorMessage", e);
            }
        }

        /// <summary>
        /// Runs after a tab's OnMouseDown, whether real or from PerformMouseDown. Every other tab
        /// is released, and the pressed tab's panel is moved to index 0 of the host with all other
        /// panels removed, so the host shows only that panel. Removing a control does not dispose
        /// it, so the other panels stay owned by their tabs.
        /// </summary>
        private void Button_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                TaskButton button = (TaskButton)sender;
                // Setting Pressed false shrinks the other tabs back to 30 px; the clicked tab was
                // already marked pressed by its own OnMouseDown.
                foreach (TaskButton other in _pnlButtons.Controls)
                {
                    if (!button.Equals(other))
                        other.Pressed = false;
                }
                _pnlPanels.Controls.Add(button.Panel);
                // With the new panel first, the loop below strips every other child and keeps just
                // it.
                _pnlPanels.Controls.SetChildIndex(button.Panel, 0);
                while (_pnlPanels.Controls.Count > 1)
                {
                    _pnlPanels.Controls.RemoveAt(1);
                }
                _pnlLink.Invalidate();
                // Feeds PanelLink_Paint, which was invalidated just above.
                _selectedIndex = _pnlButtons.Controls.IndexOf(button);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Button_MouseDown", ex);
            }
        }

        /// <summary>
        /// Scrolls the strip by the fewest slots needed to bring the tab into the visible window,
        /// then presses it.
        /// </summary>
        private void EnsureVisible(TaskButton button)
        {
            try
            {
                // Each button slot is BUTTON_WIDTH + BUTTON_OFFSET = 90 px wide, so the number of
                // fully visible slots is the room between the two arrows divided by 90. The strip
                // is moved left by -_offsetIndex slots, so button -_offsetIndex is the first one
                // in view.
                int visibleButtons = (_btRight.Left - _btLeft.Right) / (BUTTON_WIDTH + BUTTON_OFFSET);
                // Example: arrows at 44 and 598 give (598 - 44) / 90 = 6 slots. With offset 0 and
                // index 7, the loop lowers the offset to -1 (7 >= 6) and then to -2 (7 >= 6 + 1 =
                // 7). It stops at -2 because 7 < 6 + 2 = 8.
                int index = _pnlButtons.Controls.IndexOf(button);
                int offset = _offsetIndex;
                while (index < -offset || index >= visibleButtons - offset)
                {
                    if (index < -offset)
                        offset++;
                    else
                        offset--;
                }
                if (offset != _offsetIndex)
                {
                    _offsetIndex = offset;
                    for (int i = 0; i < _pnlButtons.Controls.Count; i++)
                    {
                        // Buttons before the window stay shown: the left arrow only moves the
                        // strip back over them.
                        _pnlButtons.Controls[i].Visible = i >= _offsetIndex && i < visibleButtons - _offsetIndex;
                    }
                    // The strip's x is offset * 90 + 45. Offset -2 gives -135, so the tab in slot
                    // 2 (left 190) appears at x 55, just right of the left arrow.
                    _pnlButtons.Location = new Point(_offsetIndex * (BUTTON_WIDTH + BUTTON_OFFSET) + 45, 0);
                }
                // Pressing goes through OnMouseDown, which raises MouseDown, so Button_MouseDown
                // selects the tab.
                button.PerformMouseDown();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "EnsureVisible", e);
            }
        }

        /// <summary>
        /// Shows the left arrow only when the strip is scrolled, and the right arrow when tabs
        /// remain past the current window. Example: width 460 gives 5 slots, and with 6 tabs at
        /// offset 0, 6 - 0 &gt; 5 shows the right arrow.
        /// </summary>
        private void UpdateArrows()
        {
            try
            {
                int visibleButtons = _pnlButtons.Width / (BUTTON_WIDTH + BUTTON_OFFSET);
                _btLeft.Visible = _offsetIndex < 0;
                _btRight.Visible = _pnlButtons.Controls.Count - _offsetIndex > visibleButtons;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "UpdateArrows", e);
            }
        }

        /// <summary>
        /// Appends a tab to the end of the strip if it is not there yet, then optionally scrolls to
        /// it and presses it. For a tab already in the strip, only its visibility and the arrows
        /// are updated.
        /// </summary>
        private void ShowButton(TaskButton button, bool focus)
        {
            try
            {
                int index = _pnlButtons.Controls.IndexOf(button);
                if (index == -1)
                {
                    // New tabs go to x = count * 90 + 10, y 12. Example: with the common tab and
                    // one task tab present, the next one lands at 2 * 90 + 10 = 190.
                    button.Location = new Point(_pnlButtons.Controls.Count * (BUTTON_WIDTH + BUTTON_OFFSET) + BUTTON_OFFSET, 12);
                    button.Size = new Size(BUTTON_WIDTH, BUTTON_HEIGHT);
                    _pnlButtons.Controls.Add(button);
                }
                int visibleButtons = _pnlButtons.Width / (BUTTON_WIDTH + BUTTON_OFFSET);
                button.Visible = _pnlButtons.Controls.Count < visibleButtons;
                if (focus)
                {
                    EnsureVisible(button);
                }
                UpdateArrows();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ShowButton", e);
            }
        }

        /// <summary>
        /// Removes a tab from the strip and closes the gap by moving later tabs one slot left. If
        /// the removed tab was pressed, a neighbour is pressed instead. replace is true when the
        /// tab is removed only to be re-added with a new prompt; then the status bar's pressed
        /// state is left alone.
        /// </summary>
        private void HideButton(TaskButton button, bool replace)
        {
            try
            {
                int index = _pnlButtons.Controls.IndexOf(button);
                if (index != -1)
                {
                    _pnlButtons.Controls.RemoveAt(index);
                    int count = _pnlButtons.Controls.Count;
                    for (int i = index; i < count; i++)
                    {
                        // Example: removing index 1 of four tabs moves the tabs now at 1 and 2 to
                        // x 100 and 190.
                        _pnlButtons.Controls[i].Left = i * (BUTTON_WIDTH + BUTTON_OFFSET) + BUTTON_OFFSET;
                    }
                    if (button.Pressed)
                    {
                        // The tab to the left takes over. When that would be the common tab and
                        // another task tab remains, index 1 is chosen instead, so removing tab 1
                        // of three presses the former tab 2.
                        int newIndex = index - 1;
                        if (newIndex == 0 && _pnlButtons.Controls.Count > 1)
                        {
                            newIndex = 1;
                        }
                        TaskButton newButton = (TaskButton)_pnlButtons.Controls[newIndex];
                        EnsureVisible(newButton);
                        // When a real answer (not a replacement) leaves the common tab pressed
                        // while writes are hidden, the status bar's operator-window button is
                        // released.
                        if (!replace && newIndex == 0 && _blockTPWrite)
                        {
                            TpsCtrlStatusBar._ref._pnlOpWnd.Pressed = false;
                        }
                    }
                    // Released after the neighbour is pressed, so the removed tab returns to its
                    // normal size.
                    button.Pressed = false;
                }
                UpdateArrows();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "HideButton", e);
            }
        }

        /// <summary>
        /// Returns the oldest queued write event, or null when none is left. Checking Count first
        /// keeps an empty queue from reaching Dequeue.
        /// </summary>
        private TpxEventArgs GetMessage()
        {
            TpxEventArgs message = null;
            try
            {
                lock (_messages.SyncRoot)
                {
                    if (_messages.Count > 0)
                    {
                        message = (TpxEventArgs)_messages.Dequeue();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetMessage", e);
            }
            return message;
        }

        /// <summary>
        /// Copies queued write events into the common log. With all false, at most 11 events are
        /// handled per call, so one paint does bounded work; remaining-- is evaluated only then,
        /// because || short-circuits. Processing stays true while draining so that TPxEvent and
        /// OnPaint do not start a second drain.
        /// </summary>
        private void ProcessMessages(bool all)
        {
            try
            {
                _messages.Processing = true;
                TpxEventArgs message;
                int remaining = MessageQueue.MAXTPWRITEITEMS;
                while ((all || remaining-- > 0) && (message = GetMessage()) != null)
                {
                    if (message.InstructionName == TPWRITE || message.InstructionName == TPPRINT)
                    {
                        OpenTpWrite(null, message);
                    }
                }
                // Processing is cleared under the queue's lock. If events arrived meanwhile,
                // Invalidate schedules another paint and with it another batch.
                lock (_messages.SyncRoot)
                {
                    _messages.Processing = false;
                    if (_messages.Count > 0)
                    {
                        Invalidate();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ProcessMessages", e);
            }
        }

        /// <summary>
        /// Entry point for every instruction event from the Tpx object. The mutex makes concurrent
        /// events wait their turn. Each prompt type is passed to its Open* handler through Invoke,
        /// which runs the handler on the control's thread and waits for it. Writes are logged to
        /// their task at once, but reach the common log only later through ProcessMessages.
        /// </summary>
        private void TPxEvent(object sender, TpxEventArgs e)
        {
            bool locked = false;
            try
            {
                _attendFIFO.WaitOne();
                locked = true;
                TafReflectionMessage message;
                switch (e.InstructionName)
                {
                    case TPREADFK:
                    case IMESSAGEBOX:
                        // IMessageBox shares the function-key path; TaskReadFK reads UIData to
                        // tell the two apart.
                        Invoke(new EventHandler(OpenTpReadFK), new object[] { null, e });
                        break;
                    case TPREADNUM:
                    case TPREADDNUM:
                    case INUMENTRY:
                    case IDNUMENTRY:
                        Invoke(new EventHandler(OpenTpReadNum), new object[] { null, e });
                        break;
                    case TPERASE:
                        // TPErase is broadcast first. Then the task's log for that level and every
                        // still-queued write of any task are dropped, and the common log is
                        // cleared on the UI thread, so no queued line reappears after the erase.
                        message = new TafReflectionMessage("TPX_OP_MESSAGE", e.InstructionName, this);
                        message.Data = e;
                        TafReflector.SendTafReflectorMessage(message);
                        ((TaskButton)_buttonMsgs[e.TaskName]).TpErase(e.ExecutionLevel);
                        _messages.Clear();
                        Invoke(new EventHandler(OpenTpErase), new object[] { null, e });
                        break;
                    case TPSHOW:
                        Invoke(new EventHandler(OpenTpShow), new object[] { null, e });
                        break;
                    case TPABORT:
                        message = new TafReflectionMessage("TPX_OP_MESSAGE", e.InstructionName, this);
                        message.Data = e;
                        TafReflector.SendTafReflectorMessage(message);
                        Invoke(new EventHandler(OpenTpCancel), new object[] { null, e });
                        // An abort lifts the focus block after the panels have been cancelled.
                        _blockAutoFocus = false;
                        break;
                    case INUMTUNE:
                    case IDNUMTUNE:
                        Invoke(new EventHandler(OpenTPReadTune), new object[] { null, e });
                        break;
                    case IALPHAENTRY:
                        Invoke(new EventHandler(OpenTpReadStr), new object[] { null, e });
                        break;
                    case ILISTVIEW:
                        message = new TafReflectionMessage("TPX_OP_MESSAGE", e.InstructionName, this);
                        message.Data = e;
                        TafReflector.SendTafReflectorMessage(message);
                        Invoke(new EventHandler(OpenTpReadList), new object[] { null, e });
                        break;
                    // Writes are broadcast, queued for the common log (the oldest dropped past 11)
                    // and added to the task's own level log right away.
                    case TPWRITE:
                    case TPPRINT:
                        message = new TafReflectionMessage("TPX_OP_MESSAGE", e.InstructionName, this);
                        message.Data = e;
                        TafReflector.SendTafReflectorMessage(message);
                        _messages.Enqueue(e);
                        ((TaskButton)_buttonMsgs[e.TaskName]).LogMessage(e.ExecutionLevel, e.Text);
                        break;
                    // UIShow launches an application control instead of opening a panel.
                    case "UIShow":
                        Invoke(new EventHandler(OpenUIShow), new object[] { null, e });
                        break;
                    case TPWAITAI:
                    case TPWAITAO:
                    case TPWAITDI:
                    case TPWAITDO:
                    case TPWAITGI:
                    case TPWAITGO:
                    case TPWAITUNTIL:
                    case UIMSGWRITE:
                        // All wait instructions and UIMsgWrite share the wait panel.
                        Invoke(new EventHandler(OpenTpWaitx), new object[] { null, e });
                        break;
                }
                // The mutex is released before the focus step below, which may call Invoke again.
                // locked is cleared so that finally does not release it a second time; releasing
                // an unowned mutex throws.
                _attendFIFO.ReleaseMutex();
                locked = false;
                // After a write: if no drain is running and writes are not hidden, the control
                // repaints when the launcher is visible, and OnPaint then drains the queue.
                // Otherwise it asks for focus on the UI thread.
                if (e.InstructionName == TPWRITE || e.InstructionName == TPPRINT)
                {
                    if (!_messages.Processing && !_blockTPWrite)
                    {
                        if (TpsCtrlOpLauncher.IsVisible)
                        {
                            Invalidate();
                        }
                        else
                        {
                            Invoke(new EventHandler(TakeFocus), new object[] { null, e });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "TPxEvent", ex);
            }
            finally
            {
                if (locked)
                {
                    _attendFIFO.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Asks for focus only when no system dialog is open on the site; the site must implement
        /// ITafTPDialogSite, or the cast throws.
        /// </summary>
        private void TakeFocus(object sender, EventArgs e)
        {
            try
            {
                if (!((ITafTPDialogSite)_itafSite).SystemDialogOpen)
                {
                    OnGiveMeFocus((TpxEventArgs)e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "TakeFocus", ex);
            }
        }

        /// <summary>
        /// Draws a connector from a fixed stub at x 70 to the centre of the selected tab, where x =
        /// 10 + (selected + offset) * 90 + 40. Example: selected 2 at offset 0 gives x = 230, so a
        /// bar runs from 70 to 230 at y 5, with drops at both ends. When x falls below 70, the bar
        /// is drawn from x to 70.
        /// </summary>
        private void PanelLink_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                int x = BUTTON_OFFSET + (_selectedIndex + _offsetIndex) * (BUTTON_WIDTH + BUTTON_OFFSET) + BUTTON_WIDTH / 2;
                int origin = 70;
                Rectangle rect = new Rectangle(origin, 0, 2, 7);
                e.Graphics.FillRectangle(_brush, rect);
                if (x - origin < 0)
                {
                    rect = new Rectangle(x, 5, origin - x, 2);
                }
                else
                {
                    rect = new Rectangle(origin, 5, x - origin, 2);
                }
                e.Graphics.FillRectangle(_brush, rect);
                rect = new Rectangle(x, 5, 2, 7);
                e.Graphics.FillRectangle(_brush, rect);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "PanelLink_Paint", ex);
            }
        }

        /// <summary>
        /// The left arrow raises the offset, so the strip moves right and earlier tabs come back
        /// into view; the right arrow lowers it. The strip's x follows as offset * 90 + 45.
        /// </summary>
        private void OffsetButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (_btLeft.Equals(sender))
                {
                    _offsetIndex++;
                }
                else
                {
                    _offsetIndex--;
                }
                _pnlButtons.Location = new Point(_offsetIndex * (BUTTON_WIDTH + BUTTON_OFFSET) + 45, 0);
                _pnlLink.Invalidate();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OffsetButton_Click", ex);
            }
        }

        /// <summary>
        /// Adds one write to the common tab's log and list. TpText is raised only when writes are
        /// not hidden and, as OnTpText checks, focus is not blocked.
        /// </summary>
        private void OpenTpWrite(object sender, EventArgs e)
        {
            try
            {
                TpxEventArgs args = (TpxEventArgs)e;
                _commonButton.TpWrite(args);
                if (!_blockTPWrite)
                {
                    OnTpText(args);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpWrite", ex);
            }
        }

        /// <summary>
        /// The prompt handlers share one shape. First they drain all pending writes, so the common
        /// log is current. Then they pass the args to the task's tab and ask for focus, which
        /// OnGiveMeFocus filters.
        /// </summary>
        private void OpenTpReadFK(object sender, EventArgs e)
        {
            try
            {
                ProcessMessages(true);
                TpReadFKEventArgs args = (TpReadFKEventArgs)e;
                ((TaskButton)_buttonMsgs[args.TaskName]).TpReadFK(args);
                OnGiveMeFocus(args);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpReadFK", ex);
            }
        }

        private void OpenTpReadList(object sender, EventArgs e)
        {
            try
            {
                ProcessMessages(true);
                TpReadListEventArgs args = (TpReadListEventArgs)e;
                ((TaskButton)_buttonMsgs[args.TaskName]).TpReadList(args);
                OnGiveMeFocus(args);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpReadList", ex);
            }
        }

        private void OpenTpReadStr(object sender, EventArgs e)
        {
            try
            {
                ProcessMessages(true);
                TpReadStrEventArgs args = (TpReadStrEventArgs)e;
                ((TaskButton)_buttonMsgs[args.TaskName]).TpReadStr(args);
                OnGiveMeFocus(args);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpReadStr", ex);
            }
        }

        /// <summary>
        /// Clears the level's entries in the common tab's log and its whole visible list; the
        /// task's own log was already cleared in TPxEvent.
        /// </summary>
        private void OpenTpErase(object sender, EventArgs e)
        {
            try
            {
                TpxEventArgs args = (TpxEventArgs)e;
                _commonButton.TpErase(args.ExecutionLevel);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpErase", ex);
            }
        }

        /// <summary>
        /// TP_LATEST closes this window through CloseMe; any other text is forwarded as a TPSHOW
        /// reflector message.
        /// </summary>
        private void OpenTpShow(object sender, EventArgs e)
        {
            try
            {
                ProcessMessages(true);
                TpxEventArgs args = (TpxEventArgs)e;
                if (args.Text == "TP_LATEST")
                {
                    OnCloseMe(args);
                }
                else
                {
                    TafReflectionMessage message = new TafReflectionMessage("TPSHOW", args.Text);
                    TafReflector.SendTafReflectorMessage(message);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpShow", ex);
            }
        }

        private void OpenTpReadNum(object sender, EventArgs e)
        {
            try
            {
                ProcessMessages(true);
                TpReadNumEventArgs args = (TpReadNumEventArgs)e;
                ((TaskButton)_buttonMsgs[args.TaskName]).TpReadNum(args);
                OnGiveMeFocus(args);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpReadNum", ex);
            }
        }

        private void OpenTPReadTune(object sender, EventArgs e)
        {
            try
            {
                ProcessMessages(true);
                TpReadTuneEventArgs args = (TpReadTuneEventArgs)e;
                ((TaskButton)_buttonMsgs[args.TaskName]).TpReadTune(args);
                OnGiveMeFocus(args);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTPReadTune", ex);
            }
        }

        /// <summary>
        /// An empty task name cancels the prompt on every tab, the common one included, where
        /// Ctrl_Answered only clears the blink and input flags. TpCompleted is raised afterwards in
        /// both cases.
        /// </summary>
        private void OpenTpCancel(object sender, EventArgs e)
        {
            try
            {
                ProcessMessages(true);
                TpxEventArgs args = (TpxEventArgs)e;
                if (args.TaskName != string.Empty)
                {
                    ((TaskButton)_buttonMsgs[args.TaskName]).TpCancel(args);
                }
                else
                {
                    foreach (TaskButton button in _buttonMsgs.Values)
                    {
                        button.TpCancel(args);
                    }
                }
                OnTpCompleted(args);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpCancel", ex);
            }
        }

        /// <summary>
        /// Builds launch information for the requested control type from the event. Resource names
        /// are filled in from the site's registered entry when one exists, the control is launched,
        /// and the instance id and status are reported back before the event is completed. A failed
        /// lookup is only traced, and the launch still goes ahead.
        /// </summary>
        private void OpenUIShow(object sender, EventArgs e)
        {
            try
            {
                TpUIShowEventArgs args = (TpUIShowEventArgs)e;
                int instanceId = -1;
                // instanceId is used only when GetInstanceID reports one; without one, the launch
                // info keeps its default id and no id answer is sent back.
                bool hasInstanceId = args.GetInstanceID(out instanceId);
                UIShowTacLaunchInfo launchInfo = new UIShowTacLaunchInfo();
                launchInfo.AssemblyName = args.AssemblyPath;
                launchInfo.ControlType = args.TypeName;
                launchInfo.InitParam = null;
                launchInfo.CreateNewInstance = true;
                try
                {
                    TacLaunchInfo registeredInfo = _itafSite.GetTacLaunchInfo(args.AssemblyPath, args.TypeName);
                    if (registeredInfo != null)
                    {
                        launchInfo.ResourceAssembly = registeredInfo.ResourceAssembly;
                        launchInfo.ResourceBaseName = registeredInfo.ResourceBaseName;
                    }
                    else
                    {
                        NetTrace.Write("[TpsCtrlTpx] GetTacLaunchInfo failed for: '{0}' '{1}' [{2}]\n", args.AssemblyPath, args.TypeName, Environment.TickCount);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "OpenUIShow", ex);
                }
                string initCmd = string.Empty;
                if (args.GetInitCmd(out initCmd))
                {
                    launchInfo.InitData = initCmd;
                }
                else
                {
                    launchInfo.InitData = null;
                }
                if (hasInstanceId)
                {
                    launchInfo.InstanceID = instanceId;
                }
                launchInfo.NoCloseBtn = args.NoCloseBtn;
                TacContainerContext context;
                TacLaunchInfo tacLaunchInfo = launchInfo;
                _itafSite.LaunchTPAppControl(ref tacLaunchInfo, out context);
                if (hasInstanceId)
                {
                    args.SetInstanceIDAnswer(launchInfo.InstanceID);
                }
                // The status answer is always set, and Completed then releases the waiting
                // instruction.
                args.SetStatusAnswer(launchInfo.Status);
                args.Completed();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenUIShow", ex);
            }
        }

        private void OpenTpWaitx(object sender, EventArgs e)
        {
            try
            {
                ProcessMessages(true);
                TpWaitxEventArgs args = (TpWaitxEventArgs)e;
                ((TaskButton)_buttonMsgs[args.TaskName]).TpWaitx(args);
                OnGiveMeFocus(args);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OpenTpWaitx", ex);
            }
        }

        /// <summary>
        /// Runs once. It unsubscribes the reflector categories and, when disposing, detaches and
        /// disposes the Tpx source, every tab (each disposing its panel), the fonts and the brush.
        /// The event is detached before the tabs are disposed, so no new instruction reaches a
        /// disposed tab.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    TafReflectorEventHandler evt = new TafReflectorEventHandler(ReflectorMessage);
                    TafReflector.UnsubscribeCategory(null, evt, new string[] { "TPX_OP_MESSAGE_RESPONSE", "TASKBARFLASHBUTTON" });
                    if (disposing)
                    {
                        if (_dclTpx != null)
                        {
                            _dclTpx.TpxEvent -= new TpxEventHandler(TPxEvent);
                            _dclTpx.Dispose();
                        }
                        foreach (TpsControl button in _buttonMsgs.Values)
                        {
                            button.Dispose();
                        }
                        _tpxFont.Dispose();
                        _tpxFontHeader.Dispose();
                        _brush.Dispose();
                        _itafSite = null;
                    }
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        /// <summary>
        /// Painting is where queued writes reach the common log, in batches of up to 11; it is
        /// skipped while a drain is already running.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                if (!_messages.Processing)
                {
                    ProcessMessages(false);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }

        /// <summary>
        /// Raises GiveMeFocus unless focus is blocked and the instruction is one of the blocking
        /// ones. Example: with the block on, TPReadNum still takes focus but TPReadFK does not.
        /// </summary>
        protected void OnGiveMeFocus(TpxEventArgs e)
        {
            try
            {
                bool notBlocking = !_blockingInstructions.Contains(e.InstructionName);
                if (!_blockAutoFocus || notBlocking)
                {
                    if (GiveMeFocus != null)
                    {
                        GiveMeFocus(this, e);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnGiveMeFocus", ex);
            }
        }

        protected void OnTpCompleted(TpxEventArgs e)
        {
            try
            {
                if (TpCompleted != null)
                {
                    TpCompleted(this, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnTpCompleted", ex);
            }
        }

        protected void OnTpText(TpxEventArgs e)
        {
            try
            {
                // TpText is held back while focus is blocked.
                if (!_blockAutoFocus && TpText != null)
                {
                    TpText(this, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnTpText", ex);
            }
        }

        protected void OnCloseMe(TpxEventArgs e)
        {
            try
            {
                if (CloseMe != null)
                {
                    CloseMe(this, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnCloseMe", ex);
            }
        }

        #endregion Functions

        #region MessageQueue

        /// <summary>
        /// A Queue that holds at most maxItems entries by dropping the oldest on overflow; Count,
        /// Enqueue, Dequeue and Clear lock the instance. Processing is the drain flag that the
        /// outer control sets on its write queue.
        /// </summary>
        private class MessageQueue : Queue
        {
            /// <summary>
            /// Cap for the shared write queue and for the TaskWrite list; the per-level task logs
            /// use 7.
            /// </summary>
            public const int MAXTPWRITEITEMS = 11;

            internal bool Processing;
            private int _maxItems;

            public MessageQueue(int maxItems)
            {
                _maxItems = maxItems;
                Processing = false;
            }

            public override int Count
            {
                get
                {
                    int i;
                    lock (this)
                    {
                        i = base.Count;
                    }
                    return i;
                }
            }

            #region Functions

            /// <summary>
            /// Example with maxItems 7: the eighth Enqueue adds its item and then drops the first,
            /// leaving items 2 to 8.
            /// </summary>
            public override void Enqueue(object obj)
            {
                try
                {
                    lock (this)
                    {
                        base.Enqueue(obj);
                        if (base.Count > _maxItems)
                            base.Dequeue();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Enqueue", e);
                }
            }

            public override object Dequeue()
            {
                object o = null;
                try
                {
                    lock (this)
                    {
                        o = base.Dequeue();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Dequeue", e);
                }
                return o;
            }

            public override void Clear()
            {
                try
                {
                    lock (this)
                    {
                        base.Clear();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Clear", e);
                }
            }

            #endregion Functions
        }

        #endregion MessageQueue

        #region OffsetButton

        /// <summary>
        /// Image-only arrow button; BlinkHelper paints one of its three images, and _pressed
        /// chooses between them.
        /// </summary>
        private class OffsetButton : TpsControl
        {
            private bool _pressed;
            private BlinkHelper _blHelper;

            #region Functions

            public OffsetButton(Image normal, Image pressed, Image blink)
            {
                try
                {
                    _pressed = false;
                    _blHelper = new BlinkHelper(this);
                    _blHelper.InitImages(normal, pressed, blink);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "OffsetButton", e);
                }
            }

            public bool Blink
            {
                get { return _blHelper.Blink; }
                set { _blHelper.Blink = value; }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                try
                {
                    _blHelper.CreateImage(e, _pressed);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "OnPaint", ex);
                }
            }

            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (!IsDisposed)
                    {
                        if (disposing)
                        {
                            _blHelper.Dispose();
                        }
                        base.Dispose(disposing);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException(this, "Dispose", e);
                }
            }

            #endregion Functions
        }

        #endregion OffsetButton

        #region TaskButton

        /// <summary>
        /// One tab in the strip. Each tab keeps three 7-line logs, one per execution level, owns at
        /// most one live prompt panel, and shows its task name plus, while a prompt is open, the
        /// instruction name. The common tab, created with null task info, owns the TaskWrite log
        /// instead of a prompt panel.
        /// </summary>
        private class TaskButton : TpsControl
        {
            /// <summary>
            /// Panel types counted as implemented when LaunchTaskPanel decides whether a new prompt
            /// may take the foreground while focus is blocked.
            /// </summary>
            private readonly List<string> _implementedPanels = new List<string> {
                typeof(TaskWrite).FullName,
                typeof(TaskWaitxPanel).FullName,
                typeof(TaskReadFK).FullName,
                typeof(TaskReadList).FullName
            };
            private string _taskName;
            private bool _pressed;
            private TpsCtrlTpx _parent;
            private TaskPanel _panel;
            private Brush _brush;
            private BlinkHelper _blHelper;
            private bool _userInput;
            /// <summary>
            /// Last prompt event; its instruction name is drawn as the tab's second line until
            /// TpCancel clears it.
            /// </summary>
            private TpxEventArgs _lastMessage;
            private static string _maxTimeStr;
            private static string _diBreakStr;
            /// <summary>
            /// Per-level logs of 7 lines each. LogMessage fills them, and LaunchTaskPanel replays
            /// them into plain prompts.
            /// </summary>
            private MessageQueue _messagesNormal;
            private MessageQueue _messagesUser;
            private MessageQueue _messagesTrap;
            private DRAVEVIO.Robotics.Dcl.Rapid.Task _task;

            static TaskButton()
            {
                _maxTimeStr = _diBreakStr = string.Empty;
            }

            #region Functions

            /// <summary>
            /// A null tInfo makes the common tab, with the localized all-tasks label and a
            /// TaskWrite panel. Otherwise the task's name is used, the panel stays null until a
            /// prompt arrives, and a task object is created with a PCP change handler attached. A
            /// null resource manager is replaced by a new one.
            /// </summary>
            public TaskButton(TpsCtrlTpx parent, TaskInfo tInfo, TpsResourceManager rm)
            {
                try
                {
                    _parent = parent;
                    TpsResourceManager trm = rm ?? new TpsResourceManager();
                    if (tInfo == null)
                    {
                        _taskName = trm.GetString("STBOPER_TXT_ALLTASKS");
                        _panel = new TaskWrite(parent, this);
                    }
                    else
                    {
                        _taskName = tInfo.Name;
                        _panel = null;
                        _task = new DRAVEVIO.Robotics.Dcl.Rapid.Task(tInfo);
                        _task.PCPChange += new DRAVEVIO.Robotics.Dcl.Rapid.Task.PCPChangeHandler(_task_PCPChange);
                    }
                    _lastMessage = null;
                    // The two static strings are loaded only while still empty, so by the first
                    // tab built.
                    if (_diBreakStr == string.Empty)
                    {
                        _diBreakStr = trm.GetString("STBOPER_TXT_DIBREAKOCCURED");
                        _maxTimeStr = trm.GetString("STBOPER_TXT_MAXTIMEOCCURED");
                    }
                    _pressed = false;
                    _blHelper = new BlinkHelper(this);
                    _blHelper.InitImages(trm.GetImage("TpsStatusBar.png"), trm.GetImage("TpsStatusBarSel.png"), trm.GetImage("TpsStatusBar_Blink.png"));
                    _brush = new SolidBrush(Color.Black);
                    _messagesNormal = new MessageQueue(7);
                    _messagesUser = new MessageQueue(7);
                    _messagesTrap = new MessageQueue(7);
                    Font = TpsFont.Font8b;
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "TaskButton", e);
                }
            }

            private void _task_PCPChange(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Task.PCPArgs args)
            {
            }

            #endregion Functions

            #region Properties
            public string TaskName
            {
                get { return _taskName; }
            }

            public bool UserInput
            {
                get { return _userInput; }
            }

            /// <summary>
            /// Setting false restores the 30 px size and repaints at once. Setting true goes
            /// through PerformMouseDown, so the parent's Button_MouseDown runs and selects this
            /// tab. Setting the current value does nothing.
            /// </summary>
            public bool Pressed
            {
                get { return _pressed; }
                set
                {
                    try
                    {
                        if (value != _pressed)
                        {
                            if (_pressed)
                            {
                                _pressed = false;
                                Size = new Size(BUTTON_WIDTH, BUTTON_HEIGHT);
                                Refresh();
                            }
                            else
                            {
                                PerformMouseDown();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionHelp.GenerateException(this, "set_Pressed", e);
                    }
                }
            }


            public TaskPanel Panel
            {
                get { return _panel; }
            }

            public bool Blink
            {
                get { return _blHelper.Blink; }
                set { _blHelper.Blink = value; }
            }
            #endregion Properties


            #region Functions

            /// <summary>
            /// Adds a line to the log of the given level; any level other than Normal or User goes
            /// to the Trap log. Each log keeps its last 7 lines.
            /// </summary>
            internal void LogMessage(ExecutionLevel level, string text)
            {
                try
                {
                    switch (level)
                    {
                        case ExecutionLevel.Normal:
                            _messagesNormal.Enqueue(text);
                            break;
                        case ExecutionLevel.User:
                            _messagesUser.Enqueue(text);
                            break;
                        case ExecutionLevel.Trap:
                        default:
                            _messagesTrap.Enqueue(text);
                            break;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "LogMessage", e);
                }
            }

            /// <summary>
            /// Handles both operator answers, through the Answered event, and cancels from
            /// TpCancel, where e carries Abort. It clears the input and blink state, removes the
            /// tab, and turns the panel's Answer into the SetAnswer call the event type expects.
            /// Unless the prompt was aborted or the answer is empty, it then completes the event,
            /// and it disposes the panel in every case. Finally the status bar blink is recomputed
            /// from all tabs.
            /// </summary>
            private void Ctrl_Answered(object sender, EventArgs e)
            {
                try
                {
                    TaskPanel panel = _panel;
                    _userInput = false;
                    _blHelper.Blink = false;

                    // The common tab's log panel is not answered or removed here; only its flags
                    // are reset.
                    if (panel is TaskWrite)
                        return;

                    // replace is false: this is a real answer, so HideButton may release the
                    // status bar's pressed state.
                    _parent.HideButton(this, false);

                    if (panel != null)
                    {
                        try
                        {
                            TpxEventArgs args = e as TpxEventArgs;
                            if (args == null || !(args.Abort))
                            {
                                // A wait panel's Answer is always empty, so it goes straight to
                                // disposal without SetAnswer or Completed.
                                if (panel.Answer != null && panel.Answer != string.Empty)
                                {
                                    if (panel._eArgs is TpReadFKEventArgs)
                                    {
                                        TpReadFKEventArgs dlgEventArgs = (TpReadFKEventArgs)panel._eArgs;
                                        TaskReadFK ctrl = (TaskReadFK)panel;
                                        // Answer holds the zero-based menu index. Without UIData,
                                        // or with custom button texts, the instruction gets it
                                        // one-based, so the second key answers 2. With a standard
                                        // button set it gets the DialogResult parsed from the
                                        // pressed text.
                                        int ret = int.Parse(panel.Answer);
                                        // Both logs get 'header -> button text': the common tab's
                                        // log and list (writeUI true) and this tab's own level
                                        // log.
                                        _parent._commonButton.LogAnswer(dlgEventArgs, ctrl._buttonText, true);
                                        LogAnswer(dlgEventArgs, ctrl._buttonText, false);
                                        if (dlgEventArgs.UIData == null || dlgEventArgs.UIData.ButtonTexts.Length != 0)
                                            dlgEventArgs.SetAnswer(ret + 1);
                                        else
                                            dlgEventArgs.SetAnswer(ctrl._dialogRes);

                                    }
                                    else if (panel._eArgs is TpReadTuneEventArgs)
                                    {
                                        string strValue = panel.Answer;
                                        TpReadTuneEventArgs tpEventArgs = (TpReadTuneEventArgs)panel._eArgs;
                                        _parent._commonButton.LogAnswer(tpEventArgs, panel.Answer, true);
                                        LogAnswer(tpEventArgs, panel.Answer, false);
                                        if (Environment.OSVersion.Platform != PlatformID.WinCE)
                                        {
                                            // Outside Windows CE a typed comma is read as the
                                            // decimal point, so '1,5' parses as 1.5 under the
                                            // invariant format.
                                            strValue = panel.Answer.Replace(',', '.');
                                        }
                                        tpEventArgs.SetAnswer(double.Parse(strValue, NFI_US));
                                    }
                                    else if (panel._eArgs is TpReadNumEventArgs)
                                    {
                                        TpReadNumEventArgs tpEventArgs = (TpReadNumEventArgs)panel._eArgs;
                                        _parent._commonButton.LogAnswer(tpEventArgs, panel.Answer, true);
                                        LogAnswer(tpEventArgs, panel.Answer, false);
                                        tpEventArgs.SetAnswer(double.Parse(panel.Answer, NFI_US));
                                    }
                                    else if (panel._eArgs is TpReadStrEventArgs)
                                    {
                                        TpReadStrEventArgs tpEventArgs = (TpReadStrEventArgs)panel._eArgs;
                                        _parent._commonButton.LogAnswer(tpEventArgs, panel.Answer, true);
                                        LogAnswer(tpEventArgs, panel.Answer, false);
                                        // String answers are sent wrapped in double quotes: abc is
                                        // sent as "abc" with the quotes.
                                        tpEventArgs.SetAnswer("\"" + panel.Answer + "\"");
                                    }
                                    else if (panel._eArgs is TpReadListEventArgs)
                                    {
                                        TpReadListEventArgs tpEventArgs = (TpReadListEventArgs)panel._eArgs;
                                        TaskReadList ctrl = (TaskReadList)panel;
                                        // Answer is the zero-based list index. The logged text is
                                        // the item, plus ' -> ' and the button text when a button
                                        // was used.
                                        int nIndex = int.Parse(panel.Answer);
                                        string s = tpEventArgs.Texts[nIndex];
                                        if (ctrl._buttonText != string.Empty)
                                            s = s + " -> " + ctrl._buttonText;
                                        _parent._commonButton.LogAnswer(tpEventArgs, s, true);
                                        LogAnswer(tpEventArgs, s, false);
                                        // SetAnswer gets the one-based item and a button value.
                                        // That value is -1 when the item was activated without a
                                        // button, the one-based button index for custom texts, and
                                        // the DialogResult otherwise. Example: the third item with
                                        // the second custom button gives (3, 2).
                                        if (ctrl._buttonText == string.Empty)
                                            tpEventArgs.SetAnswer(nIndex + 1, -1);
                                        else if (tpEventArgs.UIData.ButtonTexts.Length != 0)
                                            tpEventArgs.SetAnswer(nIndex + 1, ctrl._buttonIndex + 1);
                                        else
                                            tpEventArgs.SetAnswer(nIndex + 1, ctrl._dialogRes);
                                    }
                                    panel._eArgs.Completed();
                                }
                            }
                        }
                        catch (GeneralException ex)
                        {
                            // One specific HResult raised while answering is swallowed; any other
                            // GeneralException is rethrown.
                            if (ex.HResult != -1073445879)
                            {
                                ExceptionHelp.ReThrowException(this, "Ctrl_Answered", ex);
                            }
                        }
                        finally
                        {
                            // The panel is disposed whatever happened. _panel still points at it
                            // afterwards, which is why TpWrite and LogAnswer check IsDisposedEx
                            // before writing to it.
                            panel.Dispose();
                        }
                    }
                    // Blinking stays on only while some tab still waits for input and the task bar
                    // is not blinking.
                    TpsCtrlStatusBar._ref._pnlOpWnd.Blink = _parent.UserInput && !(_parent.BlinkBlocked);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "Ctrl_Answered", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Ctrl_Answered", ex);
                }
            }

            /// <summary>
            /// Finishes showing a new prompt panel. For plain instructions (no UIData) it first
            /// replays this level's log and then the prompt text into the panel. It then hooks
            /// Answered, marks input as pending, and decides whether the tab is pressed at once
            /// (maximize) or only blinks.
            /// </summary>
            private void LaunchTaskPanel()
            {
                try
                {
                    if (_panel._eArgs.UIData == null)
                    {
                        MessageQueue messages;
                        switch (_panel._eArgs.ExecutionLevel)
                        {
                            case ExecutionLevel.Normal:
                                messages =  _messagesNormal;
                                break;
                            case ExecutionLevel.User:
                                messages = _messagesUser;
                                break;
                            case ExecutionLevel.Trap:
                            default:
                                messages = _messagesTrap;
                                break;
                        }
                        // The log is copied to an array before the lines are added, so the panel
                        // gets a snapshot of up to 7 lines.
                        string[] tempArray = new string[messages.Count];
                        messages.CopyTo(tempArray, 0);
                        foreach (string message in tempArray)
                        {
                            _panel.AddText(null, message);
                        }
                        _panel.AddText(null, _panel._eArgs.Text);
                    }
                    _panel.Answered += new EventHandler(Ctrl_Answered);
                    _userInput = true;

                    bool isImplementedPanel = _implementedPanels.Contains(_panel.GetType().FullName);
                    bool maximize = false;

                    // Without a focus block, the prompt is pressed only if it is the first task
                    // tab, that is, if the strip holds just the common tab. This tab is not in the
                    // strip at this point: it is added by ShowButton below.
                    if (!_parent._blockAutoFocus)
                    {
                        maximize = _parent._pnlButtons.Controls.Count == 1;
                    }
                    else if (_parent._blockAutoFocus && isImplementedPanel && !TpsCtrlOpLauncher.IsVisible)
                    {
                        maximize = false;
                    }
                    else
                    {
                        // Otherwise the prompt is pressed only if every tab in the strip has an
                        // implemented panel type. A single number, tune or string panel keeps it
                        // in the background.
                        int missingPanels = 0;
                        foreach (TpsControl btn in _parent._pnlButtons.Controls)
                        {
                            if (!_implementedPanels.Contains((btn as TaskButton).GetPanelType()))
                                missingPanels++;
                        }
                        if (missingPanels == 0)
                        {
                            maximize = true;
                        }
                        else
                        {
                            maximize = false;
                        }
                    }

                    // Adds the tab to the strip and presses it when maximize is set; a tab that is
                    // not pressed blinks instead.
                    _parent.ShowButton(this, maximize);
                    _blHelper.Blink = !maximize;
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "LaunchTaskPanel", e);
                }
            }

            internal string GetPanelType()
            {
                return _panel.GetType().FullName;
            }

            /// <summary>
            /// Builds 'header -&gt; answer', or 'prompt text -&gt; answer' without UIData, and adds
            /// it to this tab's log for the event's level. For the common tab it also goes into the
            /// visible list while that panel is alive.
            /// </summary>
            private void LogAnswer(TpxEventArgs e, string answer, bool writeUI)
            {
                try
                {
                    string str = (e.UIData != null ? e.UIData.Header : e.Text) + " -> " + answer;
                    LogMessage(e.ExecutionLevel, str);
                    if (writeUI && !_panel.IsDisposedEx)
                    {
                        _panel.AddText(e, str);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "LogAnswer", ex);
                }
            }


            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (!IsDisposed)
                    {
                        if (disposing)
                        {
                            if (_panel != null)
                                _panel.Dispose();
                            if (_brush != null)
                                _brush.Dispose();
                            if (_task != null)
                            {
                                _task.PCPChange -= new DRAVEVIO.Robotics.Dcl.Rapid.Task.PCPChangeHandler(_task_PCPChange);
                                _task.Dispose();
                                _task = null;
                            }
                                
                            if (_blHelper != null)
                            {
                                _blHelper.Dispose();
                                _blHelper = null;
                            }
                        }
                        base.Dispose(disposing);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException(this, "Dispose", e);
                }
            }

            protected override void OnPaintBackground(PaintEventArgs e)
            {
                // nop
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                
                try
                {
                    _blHelper.CreateImage(e, _pressed);

                    int left = 0;
                    int top = 0;
                    if (_pressed)
                    {
                        left += 1;
                        top += 2;
                    }
                    bool drawWithOffset = _taskName.Length != 0 && _lastMessage != null && _lastMessage.InstructionName.Length != 0;

                    if (_taskName.Length != 0)
                    {
                        float x = left;
                        float y = top;
                        SizeF sf = e.Graphics.MeasureString(_taskName, Font);
                        // Centring uses x = (Width - text width) / 2 and y = (30 - text height) /
                        // 2; an 80 px tab with 50 px of text gives x 15.
                        x += (Width - sf.Width) / 2;
                        y += (BUTTON_HEIGHT - sf.Height) / 2;
                        int offset = 6;
                        if (drawWithOffset)
                            y -= offset;
                        e.Graphics.DrawString(_taskName, Font, _brush, x, y);
                    }
                    if (_lastMessage != null && _lastMessage.InstructionName.Length != 0)
                    {
                        float x = left;
                        float y = top;
                        string instructionName = _lastMessage.InstructionName;
                        if (instructionName.StartsWith("I"))
                        {
                            instructionName = "U" + _lastMessage.InstructionName;
                        }
                        SizeF sf = e.Graphics.MeasureString(instructionName, TpsFont.Font8);
                        x += (Width - sf.Width) / 2;
                        y += (BUTTON_HEIGHT - sf.Height) / 2;
                        int offset = 6;
                        if (drawWithOffset)
                            y += offset;
                        e.Graphics.DrawString(instructionName, TpsFont.Font8, _brush, x, y);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "OnPaint", ex);
                }
                base.OnPaint(e);
            }

            /// <summary>
            /// The 5 px taller size and the repaint happen before base.OnMouseDown raises
            /// MouseDown, so Button_MouseDown sees a tab that is already pressed.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                try
                {
                    _blHelper.Blink = false;
                    _pressed = true;
                    Size = new Size(BUTTON_WIDTH, BUTTON_HEIGHT + 5);
                    Refresh();

                    base.OnMouseDown(e);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "OnMouseDown", ex);
                }
            }

            public override string ToString()
            {
                return string.Format("{0} - {1}", base.ToString(), _taskName);
            }

            /// <summary>
            /// Used on the common tab: logs the text at its level and shows it in the list unless
            /// the panel has been disposed.
            /// </summary>
            public void TpWrite(TpxEventArgs e)
            {
                try
                {
                    LogMessage(e.ExecutionLevel, e.Text);
                    if (_panel != null && !_panel.IsDisposedEx)
                    {
                        _panel.AddText(e, e.Text);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpWrite", ex);
                }
            }


            /// <summary>
            /// Clears the instruction caption and treats the cancel as an answer. The TpxEventArgs
            /// reaches Ctrl_Answered, whose Abort check decides whether an answer is sent.
            /// </summary>
            public void TpCancel(TpxEventArgs e)
            {
                try
                {
                    _lastMessage = null;
                    Ctrl_Answered(_panel, e);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpCancel", ex);
                }
            }

            /// <summary>
            /// Clears only the log of the given level; on the common tab the whole visible list is
            /// cleared as well.
            /// </summary>
            public void TpErase(ExecutionLevel level)
            {
                try
                {
                    switch (level)
                    {
                        case ExecutionLevel.Normal:
                            _messagesNormal.Clear();
                            break;
                        case ExecutionLevel.User:
                            _messagesUser.Clear();
                            break;
                        case ExecutionLevel.Trap:
                        default:
                            _messagesTrap.Clear();
                            break;
                    }
                    if (_panel is TaskWrite)
                    {
                        ((TaskWrite)_panel).Clear();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpCancel", ex);
                }
            }

            /// <summary>
            /// A new prompt replaces any previous panel. The tab is taken out of the strip as a
            /// replacement and the old panel disposed, then the new panel is built and launched.
            /// TpReadNum, TpReadTune, TpReadStr, TpReadList and TpWaitx follow the same steps.
            /// </summary>
            public void TpReadFK(TpReadFKEventArgs e)
            {
                try
                {
                    _lastMessage = e;
                    if (_panel != null)
                    {
                        _parent.HideButton(this, true);
                        _panel.Dispose();
                    }
                    _panel = new TaskReadFK(_parent, this, e);
                    LaunchTaskPanel();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpReadFK", ex);
                }
            }

            public void TpReadNum(TpReadNumEventArgs e)
            {
                try
                {
                    _lastMessage = e;
                    if (_panel != null)
                    {
                        _parent.HideButton(this, true);
                        _panel.Dispose();
                    }
                    _panel = new TaskReadNum(_parent, this, e);
                    LaunchTaskPanel();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpReadNum", ex);
                }
            }

            public void TpReadTune(TpReadTuneEventArgs e)
            {
                try
                {
                    _lastMessage = e;
                    if (_panel != null)
                    {
                        _parent.HideButton(this, true);
                        _panel.Dispose();
                    }
                    _panel = new TaskReadTune(_parent, this, e);
                    LaunchTaskPanel();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpReadTune", ex);
                }
            }

            public void TpReadStr(TpReadStrEventArgs e)
            {
                try
                {
                    _lastMessage = e;
                    if (_panel != null)
                    {
                        _parent.HideButton(this, true);
                        _panel.Dispose();
                    }
                    _panel = new TaskReadStr(_parent, this, e);
                    LaunchTaskPanel();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpReadStr", ex);
                }
            }
            public void TpReadList(TpReadListEventArgs e)
            {
                try
                {
                    _lastMessage = e;
                    if (_panel != null)
                    {
                        _parent.HideButton(this, true);
                        _panel.Dispose();
                    }
                    _panel = new TaskReadList(_parent, this, e);
                    LaunchTaskPanel();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpReadList", ex);
                }
            }

            /// <summary>
            /// Simulates a left click at (1, 1) by calling OnMouseDown directly, which also raises
            /// MouseDown for the parent.
            /// </summary>
            public void PerformMouseDown()
            {
                try
                {
                    OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "PerformMouseDown", e);
                }
            }

            public void TpWaitx(TpWaitxEventArgs e)
            {
                try
                {
                    _lastMessage = e;
                    if (_panel != null)
                    {
                        _parent.HideButton(this, true);
                        _panel.Dispose();
                    }
                    _panel = new TaskWaitxPanel(_parent, this, e);
                    LaunchTaskPanel();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpReadStr", ex);
                }
            }
            #endregion Functions
        }

        #endregion TaskButton

        #region TaskPanels

        /// <summary>
        /// Base of every panel shown in the host area. It keeps the event args, the parent and the
        /// owning tab, sizes itself to 640 x 343 and raises Answered. Subclasses supply Answer,
        /// which Ctrl_Answered reads, and AddText for history lines.
        /// </summary>
        private abstract class TaskPanel : TpsControl
        {
            protected TpsCtrlTpx _parent;
            protected internal TaskButton _button;
            protected TpsResourceManager _tpsRM;
            /// <summary>
            /// The prompt's event; answers are delivered through it and Completed is called on it.
            /// </summary>
            internal TpxEventArgs _eArgs;
            public event EventHandler Answered;

            // to allow the parent container to check if the control has been disposed
            internal bool IsDisposedEx
            {
                get
                {
                    return IsDisposed;
                }
            }

            public abstract string Answer { get; }

            public TaskPanel(TpsCtrlTpx parent, TaskButton button, TpxEventArgs e)
            {
                try
                {
                    _button = button;
                    _parent = parent;
                    _eArgs = e;
                    InitializeComponent();
                    // Derived constructors run after this one, so their layout code can already
                    // use _tpsRM.
                    _tpsRM = new TpsResourceManager();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TaskPanel", ex);
                }
            }

            private void InitializeComponent()
            {
                BackColor = Color.White;
                Size = new Size(BUTTON_WIDTH * 8, 343);
            }

            protected virtual void OnAnswered(EventArgs e)
            {
                try
                {
                    if (Answered != null)
                    {
                        Answered(this, e);
                    }
                }
                catch (GeneralException ex)
                {

                    ExceptionHelp.ReThrowException(this, "OnAnswered", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "OnAnswered", ex);
                }
            }

            public abstract void AddText(TpxEventArgs e, string text);

            public override string ToString()
            {
                return string.Format("{0} - {1}", base.ToString(), _button.TaskName);
            }
        }

        #endregion TaskPanel

        #region TaskWrite

        /// <summary>
        /// The common tab's log panel: a non-scrolling list of the last 11 rows, with a command bar
        /// to clear it, hide writes and toggle task-name prefixes. Its Answer is always empty.
        /// </summary>
        private class TaskWrite : TaskPanel
        {
            private ListView _listView;
            private ColumnHeader _col;
            private CommandBar _commandBar;
            private MenuItem _miClear;
            private MenuItem _miBlock;
            private MenuItem _miBlockTask;

            public TaskWrite(TpsCtrlTpx parent, TaskButton button)
                : base(parent, button, null)
            {
                try
                {
                    InitializeComponent();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "TaskWrite", e);
                }
            }

            /// <summary>
            /// The command bar sits at the bottom and the list fills the rest, overlapping the bar
            /// by 1 px, with 21 px rows.
            /// </summary>
            private void InitializeComponent()
            {
                _col = new ColumnHeader();
                _listView = new ListView();
                _commandBar = new CommandBar();
                _miClear = new MenuItem();
                _miBlock = new MenuItem();
                _miBlockTask = new MenuItem();

                _commandBar.Location = new Point(0, Height - _commandBar.Size.Height);
                _commandBar.Menu = new MainMenu();
                _commandBar.Menu.MenuItems.Add(_miClear);
                _commandBar.Menu.MenuItems.Add(_miBlock);
                _commandBar.Menu.MenuItems.Add(_miBlockTask);

                _col.Width = (BUTTON_WIDTH * 8) - 1;
                _listView.Location = new Point(0, 0);
                _listView.Size = new Size(BUTTON_WIDTH * 8, Height - _commandBar.Height + 1);
                _listView.View = View.List;
                _listView.ItemHeigth = 21;
                _listView.Columns.Add(_col);
                _listView.Font = _parent._tpxFont;
                _listView.ShowNumberOfItems = false;
                _listView.Scrollable = false;

                _miClear.Text = _tpsRM.GetString("STBOPER_TXT_CMDCLEAR");
                _miClear.Click += new EventHandler(Clear_Click);
                _miBlock.Text = _tpsRM.GetString("STBOPER_TXT_DONTSHOWLOG");
                _miBlock.Click += new EventHandler(Block_Click);
                _miBlockTask.Text = _tpsRM.GetString("STBOPER_TXT_DONTSHOWTASK");
                _miBlockTask.Click += new EventHandler(BlockTask_Click);

                Controls.Add(_commandBar);
                Controls.Add(_listView);
            }

            private void Clear_Click(object sender, EventArgs e)
            {
                try
                {
                    lock (_listView.Items)
                    {
                        _listView.Items.Clear();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Clear_Click", ex);
                }
            }

            /// <summary>
            /// Toggles hiding of writes. While hidden, the list is invisible, the task-name toggle
            /// is disabled, and TPxEvent stops taking focus or raising TpText for writes; rows are
            /// still added to the list.
            /// </summary>
            private void Block_Click(object sender, EventArgs e)
            {
                try
                {
                    lock (_listView.Items)
                    {
                        if (_parent._blockTPWrite)
                        {
                            _parent._blockTPWrite = false;
                            _miBlock.Text = _tpsRM.GetString("STBOPER_TXT_DONTSHOWLOG");
                            _miBlockTask.Enabled = true;
                        }
                        else
                        {
                            _parent._blockTPWrite = true;
                            _miBlock.Text = _tpsRM.GetString("STBOPER_TXT_SHOWLOG");
                            _miBlockTask.Enabled = false;
                        }
                        _listView.Visible = !_parent._blockTPWrite;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Block_Click", ex);
                }
            }

            /// <summary>
            /// Affects only rows added afterwards; existing items keep their prefix.
            /// </summary>
            private void BlockTask_Click(object sender, EventArgs e)
            {
                try
                {
                    lock (_listView.Items)
                    {
                        if (_parent._blockTPTaskName)
                        {
                            _parent._blockTPTaskName = false;
                            _miBlockTask.Text = _tpsRM.GetString("STBOPER_TXT_DONTSHOWTASK");
                        }
                        else
                        {
                            _parent._blockTPTaskName = true;
                            _miBlockTask.Text = _tpsRM.GetString("STBOPER_TXT_SHOWTASK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "BlockTask_Click", ex);
                }
            }

            /// <summary>
            /// Splits plain text into 40-character rows; UIData text stays whole. With a task name,
            /// the first row reads 'name-&gt;text' and later rows are indented by name length + 2
            /// spaces so they line up. For task T1, a 95-character line gives 'T1-&gt;' plus 40
            /// characters, then two rows of 4 spaces plus 40 and plus 15. With task names hidden,
            /// there is no prefix or indent. The list keeps the newest 11 rows.
            /// </summary>
            public override void AddText(TpxEventArgs e, string text)
            {
                try
                {
                    string s;
                    bool firstTime = true;
                    while (text != string.Empty)
                    {
                        if (e.UIData == null && text.Length > 40)
                        {
                            s = text.Substring(0, 40);
                            text = text.Substring(40);
                        }
                        else
                        {
                            s = text;
                            text = string.Empty;
                        }
                        ListViewItem item = new ListViewItem();
                        if (e.TaskName != string.Empty)
                            if (!firstTime)
                            {
                                if (!_parent._blockTPTaskName)
                                    for (int i = 0; i < e.TaskName.Length + 2; i++)
                                        s = s.Insert(0, " ");
                                item.Text = s;
                            }
                            else
                                if (_parent._blockTPTaskName)
                                    item.Text = s;
                            else
                                item.Text = e.TaskName + "->" + s;
                        else
                            item.Text = s;

                        lock (_listView.Items)
                        {
                            // Dropping the oldest row keeps the list at MAXTPWRITEITEMS rows.
                            if (_listView.Items.Count >= MessageQueue.MAXTPWRITEITEMS)
                                _listView.Items.RemoveAt(0);
                            _listView.Items.Add(item);
                            firstTime = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "AddText", ex);
                }
            }

            public void Clear()
            {
                try
                {
                    lock (_listView.Items)
                    {
                        _listView.Items.Clear();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Clear", ex);
                }
            }

            public override string Answer
            {
                get { return string.Empty; }
            }
        }

        #endregion TaskWrite

        #region TaskReadBase

        /// <summary>
        /// Common layout for input prompts: a text label on the left, a side panel from x 450, and
        /// a command bar whose OK item stays disabled until the answer box has text. Subclasses add
        /// the answer box, header and icon as they need them, and implement Ok_Click.
        /// </summary>
        private abstract class TaskReadBase : TaskPanel
        {
            private CommandBar _commandBar;
            protected MenuItem _miOk;
            protected TpsControl _panel;
            protected Label _lbText;
            protected internal TextBox _tbAnswer;
            protected PictureBox _pbIcon;
            protected TpsLabel _lbHeader;
            /// <summary>
            /// Empty until the operator answers; Ctrl_Answered ignores an empty answer.
            /// </summary>
            protected string _answer;
            /// <summary>
            /// Number of lines currently in _lbText as AddText counts them; kept at 9 or fewer.
            /// </summary>
            private int _lineCounter;

            protected MainMenu Menu
            {
                get { return _commandBar.Menu; }
            }


            public override string Answer
            {
                get { return _answer; }
            }

            #region Functions

            public TaskReadBase(TpsCtrlTpx parent, TaskButton button, TpxEventArgs e)
                : base(parent, button, e)
            {
                try
                {
                    InitializeComponent();
                    _answer = string.Empty;
                    _lineCounter = 0;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TaskReadBase", ex);
                }
            }

            private void InitializeComponent()
            {
                _commandBar = new CommandBar();
                _miOk = new MenuItem();
                _panel = new TpsControl();
                _lbText = new Label();

                _commandBar.Location = new Point(0, Height - _commandBar.Size.Height);
                _commandBar.Menu = new MainMenu();
                _commandBar.Menu.MenuItems.Add(_miOk);

                _miOk.Text = _tpsRM.GetString("COMMON_TXT_OK");
                _miOk.Click += new EventHandler(Ok_Click);
                _miOk.DockToRight = true;
                _miOk.Enabled = false;

                _lbText.Location = new Point(4, BUTTON_OFFSET);
                _lbText.Size = new Size(615, 220);
                _lbText.Font = _parent._tpxFont;
                _lbText.Text = string.Empty;

                _panel.Location = new Point(450, 0);
                _panel.Size = new Size(Width - _panel.Left, Height - _commandBar.Height);

                Controls.Add(_commandBar);
                Controls.Add(_lbText);
                Controls.Add(_panel);
            }

            protected abstract void Ok_Click(object sender, EventArgs e);

            /// <summary>
            /// OK is enabled whenever the box is non-empty. After a rejected value the number panel
            /// disables it, and the next edit enables it again.
            /// </summary>
            private void Num_TextChanged(object sender, EventArgs e)
            {
                try
                {
                    _miOk.Enabled = !(_tbAnswer.TextLength == 0);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Num_TextChanged", ex);
                }
            }


            /// <summary>
            /// Adds the answer box at (10, 240), 400 x 30; used by the number, tune and string
            /// panels.
            /// </summary>
            protected internal void InitializeTextBox()
            {
                _tbAnswer = new TextBox();

                _tbAnswer.Location = new Point(BUTTON_OFFSET, 240);
                _tbAnswer.Size = new Size(BUTTON_WIDTH * 5, BUTTON_HEIGHT);
                _tbAnswer.Font = _parent._tpxFont;
                _tbAnswer.TextChanged += new EventHandler(Num_TextChanged);

                Controls.Add(_tbAnswer);
            }

            /// <summary>
            /// Needs UIData. It shows the icon (60 x 60, from 80 * 3 / 4) and the header, and moves
            /// the text label down 55 px while shortening it by the same amount, so the three do
            /// not overlap.
            /// </summary>
            protected internal void InitializeHeaderIcon()
            {
                try
                {
                    _pbIcon = new PictureBox();
                    _lbHeader = new TpsLabel();

                    _pbIcon.Location = new Point(BUTTON_OFFSET, BUTTON_OFFSET);
                    _pbIcon.Size = new Size(BUTTON_WIDTH * 3 / 4, BUTTON_WIDTH * 3 / 4);
                    _pbIcon.Image = GetIconImage(_eArgs.UIData.Icon);

                    _lbHeader.Location = new Point(75, BUTTON_OFFSET * 2);
                    _lbHeader.Size = new Size(500, 24);
                    _lbHeader.Font = _parent._tpxFontHeader;
                    _lbHeader.Text = _eArgs.UIData.Header;

                    _lbText.Top += 55;
                    _lbText.Height = _lbText.Height - 55;

                    Controls.Add(_pbIcon);
                    Controls.Add(_lbHeader);
                    _lbHeader.BringToFront();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "InitializeHeaderIcon", ex);
                }
            }

            /// <summary>
            /// Maps a localized button text back to a DialogResult by comparing it with each
            /// resource string; a custom text matches none and gives None.
            /// </summary>
            protected DialogResult ParseDialogResult(string res)
            {
                try
                {
                    if (res == _tpsRM.GetString("COMMON_TXT_OK"))
                        return DialogResult.OK;
                    if (res == _tpsRM.GetString("COMMON_TXT_ABORT"))
                        return DialogResult.Abort;
                    if (res == _tpsRM.GetString("COMMON_TXT_RETRY"))
                        return DialogResult.Retry;
                    if (res == _tpsRM.GetString("COMMON_TXT_IGNORE"))
                        return DialogResult.Ignore;
                    if (res == _tpsRM.GetString("COMMON_TXT_CANCEL"))
                        return DialogResult.Cancel;
                    if (res == _tpsRM.GetString("COMMON_TXT_YES"))
                        return DialogResult.Yes;
                    if (res == _tpsRM.GetString("COMMON_TXT_NO"))
                        return DialogResult.No;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException("TpxEventArgs", "ParseButtons", ex);
                }
                return DialogResult.None;
            }

            /// <summary>
            /// Returns the localized texts of a standard button set in display order, e.g. Yes, No,
            /// Cancel for YesNoCancel; any other value gives an empty array.
            /// </summary>
            protected string[] GetButtonsTexts(MessageBoxButtons buttons)
            {
                string[] buttonsArray = new string[0];
                try
                {
                    ArrayList list = new ArrayList();
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            list.Add(_tpsRM.GetString("COMMON_TXT_ABORT"));
                            list.Add(_tpsRM.GetString("COMMON_TXT_RETRY"));
                            list.Add(_tpsRM.GetString("COMMON_TXT_IGNORE"));
                            break;
                        case MessageBoxButtons.OK:
                            list.Add(_tpsRM.GetString("COMMON_TXT_OK"));
                            break;
                        case MessageBoxButtons.OKCancel:
                            list.Add(_tpsRM.GetString("COMMON_TXT_OK"));
                            list.Add(_tpsRM.GetString("COMMON_TXT_CANCEL"));
                            break;
                        case MessageBoxButtons.RetryCancel:
                            list.Add(_tpsRM.GetString("COMMON_TXT_RETRY"));
                            list.Add(_tpsRM.GetString("COMMON_TXT_CANCEL"));
                            break;
                        case MessageBoxButtons.YesNo:
                            list.Add(_tpsRM.GetString("COMMON_TXT_YES"));
                            list.Add(_tpsRM.GetString("COMMON_TXT_NO"));
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            list.Add(_tpsRM.GetString("COMMON_TXT_YES"));
                            list.Add(_tpsRM.GetString("COMMON_TXT_NO"));
                            list.Add(_tpsRM.GetString("COMMON_TXT_CANCEL"));
                            break;
                    }
                    buttonsArray = new string[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        buttonsArray[i] = list[i].ToString();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "GetButtonsTexts", ex);
                }
                return buttonsArray;
            }

            /// <summary>
            /// dnum instructions are shown with 16 significant digits, all others with 9. The same
            /// format serves the initial, minimum, maximum and tuned values.
            /// </summary>
            protected string GetNumFormat(string InstructionName)
            {
                string format = "G9";
                if (InstructionName == TpsCtrlTpx.TPREADDNUM || InstructionName == TpsCtrlTpx.IDNUMENTRY || InstructionName == TpsCtrlTpx.IDNUMTUNE)
                {
                    format = "G16";
                }
                return format;
            }

            /// <summary>
            /// Hand maps to the error image, Question and Asterisk to the information image, and
            /// Exclamation to the warning image; Error, Information and Warning share those enum
            /// values. Any other icon, None included, gives no image.
            /// </summary>
            private Image GetIconImage(MessageBoxIcon icon)
            {
                try
                {
                    string imageName = string.Empty;
                    switch (icon)
                    {
                        case MessageBoxIcon.Hand:
                            imageName = "tpu-error32.png";
                            break;
                        case MessageBoxIcon.Question:
                        case MessageBoxIcon.Asterisk:
                            imageName = "tpu-information32.png";
                            break;
                        case MessageBoxIcon.Exclamation:
                            imageName = "tpu-waringSign32.png";
                            break;
                        default:
                            return null;
                    }
                    return _tpsRM.GetImage(imageName);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "GetIconImage", e);
                }
                return null;
            }

            /// <summary>
            /// Appends a line to the label, wrapped at 40 characters for plain prompts, and keeps
            /// at most 9 lines by trimming lines from the top. Example: with 8 lines shown, a
            /// 95-character text adds 3; 11 exceeds 9, so two leading lines are dropped.
            /// </summary>
            public override void AddText(TpxEventArgs e, string text)
            {
                try
                {
                    string newText = text;
                    int nLines = 1;
             
                    if (_eArgs.UIData == null && text.Length > 40)
                    {
                        newText = String.Empty;
                        while (text.Length > 40)
                        {
                            newText += text.Substring(0, 40) + "\n\r";
                            text = text.Substring(40, text.Length - 40);
                            nLines++;
                        }
                        newText += text;
                    }

                    string initText = _lbText.Text;
                    _lineCounter += nLines;

                    while (_lineCounter > 9)
                    {
                        int index = initText.IndexOf("\n\r");
                        if (index != -1)
                        {
                            initText = initText.Substring(index + 1);
                            _lineCounter--;
                        }
                        else
                        {
                            // Raised when the counter claims more lines than the text has
                            // separators; the catch below reports it.
                            throw new ApplicationException("Line counter does not match the return carriers");
                        }
                    }
                    _lbText.Text = initText + ((initText == string.Empty) ? string.Empty : "\n\r") + newText;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "AddText", ex);
                }
            }

            #endregion Functions
        }

        #endregion TaskReadBase

        #region TaskReadFK

        /// <summary>
        /// Function-key and message-box prompt. Plain TPReadFK shows each function key as a menu
        /// item. With UIData it shows a header, the message, buttons docked right and an optional
        /// image in the side panel. It broadcasts itself and listens for answers given in another
        /// view.
        /// </summary>
        private class TaskReadFK : TaskReadBase
        {
            private Image _image;
            private ImageAttributes _imageAttr;
            private Pen _pen;
            private Rectangle _destRect;
            /// <summary>
            /// Filled when the prompt is answered and read by Ctrl_Answered: the parsed result and
            /// the pressed text.
            /// </summary>
            internal DialogResult _dialogRes;
            internal string _buttonText;

            public TaskReadFK(TpsCtrlTpx parent, TaskButton button, TpReadFKEventArgs e)
                : base(parent, button, e)
            {
                try
                {
                    InitializeComponent();
                    _lbText.Size = new Size(615, 255);
                    _dialogRes = DialogResult.None;
                    _pen = null;
                    _image = null;
                    Menu.MenuItems.Clear();

                    if (e.UIData != null)
                    {
                        InitializeHeaderIcon();
                        string[] buttons;
                        // Custom texts take precedence over the standard set; with neither, the
                        // prompt has no buttons.
                        if (e.UIData.ButtonTexts.Length != 0)
                            buttons = e.UIData.ButtonTexts;
                        else if (e.UIData.ButtonsEnabled)
                            buttons = GetButtonsTexts(e.UIData.Buttons);
                        else
                            buttons = new string[0];

                        foreach (string res in buttons)
                        {
                            MenuItem mi = new MenuItem(res);
                            mi.DockToRight = true;
                            mi.Click += new EventHandler(MenuItem_Click);
                            Menu.MenuItems.Add(mi);
                        }
                        _lbText.Text = e.UIData.Message;

                        if (e.UIData.ImageName != string.Empty)
                        {
                            _image = _tpsRM.GetImage(e.UIData.ImageName);
                        }
                        if (_image != null)
                        {
                            _imageAttr = new ImageAttributes();
                            // Magenta pixels are drawn transparent.
                            _imageAttr.SetColorKey(Color.Magenta, Color.Magenta);
                            _pen = new Pen(Color.Black);
                            int x = 0;
                            int y = 0;
                            int width = _image.Width;
                            int height = _image.Height;
                            // Example: the 190 px side panel and a 100 px image give x = (190 -
                            // 100 - 4) / 2 = 43; an image wider than the panel is drawn from 0.
                            int border = 2 * 2;
                            if (_image.Width < _panel.Width - border)
                            {
                                x = (_panel.Width - _image.Width - border) / 2;
                            }
                            if (_image.Height < _panel.Height - border)
                            {
                                y = (_panel.Height - _image.Height - border) / 2;
                            }
                            _destRect = new Rectangle(x, y, width, height);
                            _panel.Paint += new PaintEventHandler(Panel_Paint);
                            // Header and text are narrowed to end 1 px left of the side panel, so
                            // they do not overlap the image.
                            if (_lbHeader.Right > _panel.Left)
                            {
                                _lbHeader.Width -= _lbHeader.Right - _panel.Left + 1;
                            }
                            if (_lbText.Right > _panel.Left)
                            {
                                _lbText.Width -= _lbText.Right - _panel.Left + 1;
                            }
                        }
                        else
                        {
                            _pen = null;
                            _image = null;
                        }
                    }
                    else
                    {
                        foreach (string res in e.FunctionKeys)
                        {
                            MenuItem mi = new MenuItem(res);
                            mi.Click += new EventHandler(MenuItem_Click);
                            Menu.MenuItems.Add(mi);
                        }
                    }

                    TafReflectionMessage message = new TafReflectionMessage("TPX_OP_MESSAGE", e.InstructionName, this);
                    message.Data = e;
                    TafReflector.SendTafReflectorMessage(message);

                    TafReflectorEventHandler evt = new TafReflectorEventHandler(TaskReadFK_ReflectorMessage);
                    TafReflector.SubscribeCategory(null, evt, new string[] { "TPX_OP_MESSAGE_RESPONSE" });
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TaskReadFK", ex);
                }
            }

            private void InitializeComponent()
            {
            }

            private void Panel_Paint(object sender, PaintEventArgs e)
            {
                try
                {
                    if (_image != null)
                    {
                        e.Graphics.DrawImage(_image, _destRect, 0, 0, _image.Width, _image.Height, GraphicsUnit.Pixel, _imageAttr);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Panel_Paint", ex);
                }
            }

            /// <summary>
            /// Answer is the zero-based menu position; Ctrl_Answered turns it into the
            /// instruction's result.
            /// </summary>
            private void MenuItem_Click(object sender, EventArgs e)
            {
                try
                {
                    MenuItem mi = (MenuItem)sender;
                    _dialogRes = ParseDialogResult(mi.Text);
                    _buttonText = mi.Text;
                    _answer = mi.Index.ToString();
                    OnAnswered(EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "MenuItem_Click", ex);
                }
            }

            private void TaskReadFK_ReflectorMessage(object sender, TafReflectionMessage message)
            {
                try
                {
                    if (message.Category == "TPX_OP_MESSAGE_RESPONSE")
                    {
                        if (message.Message == "IMESSAGEBOX ANSWER")
                        {
                            OPMessageResponse response = message.Data as OPMessageResponse;
                            // Each subscribed panel receives every answer; only the one named as
                            // Originator reacts.
                            if (response.Originator == this)
                            {
                                _dialogRes = ParseDialogResult(response.ButtonText);
                                _buttonText = response.ButtonText;
                                _answer = response.ButtonIndex.ToString();
                                OnAnswered(EventArgs.Empty);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException(this, "TaskReadFK_ReflectorMessage", e);
                }
            }
            /// <summary>
            /// Unsubscribes before base disposal, so answers no longer reach a disposed panel.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (!IsDisposed)
                {
                    TafReflectorEventHandler evt = new TafReflectorEventHandler(TaskReadFK_ReflectorMessage);
                    TafReflector.UnsubscribeCategory(null, evt, new string[] { "TPX_OP_MESSAGE_RESPONSE" });
                    if (disposing && _pen != null)
                        _pen.Dispose();
                    base.Dispose(disposing);
                }
            }

            /// <summary>
            /// The OK item was removed in the constructor; answers come only from menu items and
            /// reflector messages.
            /// </summary>
            protected override void Ok_Click(object sender, EventArgs e)
            {
            }
        }

        #endregion TaskReadFK

        #region TaskReadNum

        /// <summary>
        /// Number prompt with a numeric keypad that types into the answer box. With UIData it shows
        /// a header, the initial value and min/max labels, and disables the decimal point for
        /// integer input. Ok_Click checks the value before accepting it.
        /// </summary>
        private class TaskReadNum : TaskReadBase
        {
            private const int XOffSet = 5;
            protected NumPad _numPad;

            public TaskReadNum(TpsCtrlTpx parent, TaskButton button, TpReadNumEventArgs e)
                : base(parent, button, e)
            {
                try
                {
                    InitializeComponent();
                    InitializeTextBox();
                    _lbText.Size = new Size(443, 220);
                    if (e.UIData != null)
                    {
                        InitializeHeaderIcon();
                        _numPad.EnablePoint = !e.AsInteger;
                        string strFormat = GetNumFormat(e.InstructionName);
                        if (e.InitValueEnabled)
                        {
                            _tbAnswer.Text = e.InitValue.ToString(strFormat, NFI_US);
                            _tbAnswer.SelectAll();
                            _miOk.Enabled = !(_tbAnswer.TextLength == 0);
                        }
                        // Label positions: min only at y 76; min and max at 42 and 75; max only at
                        // 75. Each value sits 15 px below its caption.
                        int y = 76;
                        int spaceBetweenLabel = 15;
                        if (e.MinValueEnabled)
                        {
                            if (e.MaxValueEnabled)
                            {
                                y = 42;
                            }
                            Label lbMin = new Label();
                            Label lbMinValue = new Label();
                            lbMin.Font = TpsFont.Font9b;
                            lbMinValue.Font = TpsFont.Font10b;
                            lbMin.Location = new Point(XOffSet, y);
                            lbMinValue.Location = new Point(XOffSet, y + spaceBetweenLabel);
                            lbMinValue.Size = lbMin.Size = new Size(_panel.Width - BUTTON_OFFSET, BUTTON_HEIGHT * 3 / 5);
                            lbMin.Text = _tpsRM.GetString("COMMON_TXT_MIN") + ":";

                            lbMinValue.Text = e.MinValue.ToString(strFormat, NFI_US);
                            _panel.Controls.Add(lbMin);
                            _panel.Controls.Add(lbMinValue);
                        }
                        if (e.MaxValueEnabled)
                        {
                            y = 75;
                            Label lbMax = new Label();
                            Label lbMaxValue = new Label();
                            lbMax.Font = TpsFont.Font9b;
                            lbMaxValue.Font = TpsFont.Font10b;
                            lbMax.Location = new Point(XOffSet, y);
                            lbMaxValue.Location = new Point(XOffSet, y + spaceBetweenLabel);
                            lbMaxValue.Size = lbMax.Size = new Size(_panel.Width - BUTTON_OFFSET, BUTTON_HEIGHT * 3 / 5);
                            lbMax.Text = _tpsRM.GetString("COMMON_TXT_MAX") + ":";
                            lbMaxValue.Text = e.MaxValue.ToString(strFormat, NFI_US);
                            _panel.Controls.Add(lbMax);
                            _panel.Controls.Add(lbMaxValue);
                        }
                        _lbText.Text = e.UIData.Message;
                        // Each paint of the side panel moves focus back to the answer box.
                        _panel.Paint += new PaintEventHandler(Panel_Paint);
                    }
                    _numPad.Target = _tbAnswer;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TaskReadNum", ex);
                }
            }

            private void InitializeComponent()
            {
                _numPad = new NumPad();

                _panel.Width = 193;
                _panel.Left = 447;
                _numPad.Location = new Point((_panel.Width - _numPad.Width) / 2, 108);
                _panel.Controls.Add(_numPad);
            }

            private void OnError(object sender, MessageBoxEventArgs e)
            {
                try
                {
                    _tbAnswer.SelectAll();
                    _tbAnswer.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "OnError", ex);
                }
            }

            private void Panel_Paint(object sender, PaintEventArgs e)
            {
                try
                {
                    _tbAnswer.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Panel_Paint", ex);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        _numPad.Dispose();
                    }
                    base.Dispose(disposing);
                }
            }

            /// <summary>
            /// Parses the text with the invariant format. For UIData prompts it then checks
            /// integer, minimum and maximum, in that order. The first failure is shown in a message
            /// box, OK is disabled and the text reselected; for example, min 0 with input -1 gives
            /// the minimum error. An accepted answer keeps the comma-to-point conversion.
            /// </summary>
            protected override void Ok_Click(object sender, EventArgs e)
            {
                try
                {
                    string error = string.Empty;
                    string ret = _tbAnswer.Text;
                    try
                    {
                        if (Environment.OSVersion.Platform != PlatformID.WinCE)
                        {
                            ret = ret.Replace(',', '.');
                        }
                        double num = double.Parse(ret, NFI_US);
                        if (_eArgs.UIData != null)
                        {
                            TpReadNumEventArgs readNum = (TpReadNumEventArgs)_eArgs;
                            // The integer check looks at the converted text for a point, so a
                            // comma decimal is refused too.
                            if (readNum.AsInteger && ret.IndexOf('.') != -1)
                                error = _tpsRM.GetString("VIEWOPR_TXT_E_ASINTEGER");
                            else if (readNum.MinValueEnabled && num < readNum.MinValue)
                                error = string.Format(_tpsRM.GetString("VIEWOPR_TXT_E_MINVALUE"), readNum.MinValue);
                            else if (readNum.MaxValueEnabled && num > readNum.MaxValue)
                                error = string.Format(_tpsRM.GetString("VIEWOPR_TXT_E_MAXVALUE"), readNum.MaxValue);
                        }
                    }
                    catch
                    {
                        error = _tpsRM.GetString("VIEWOPR_TXT_INVALIDDATA");
                    }
                    if (!string.IsNullOrEmpty(error))
                    {
                        GTPUMessageBox.Show(TopLevelControl, new MessageBoxEventHandler(OnError), error);
                        _miOk.Enabled = false;
                        return;
                    }
                    _answer = ret;
                    OnAnswered(EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Ok_Click", ex);
                }
            }
        }

        #endregion TaskReadNum

        #region TaskReadTune

        /// <summary>
        /// Tune prompt: a read-only value box with minus and plus buttons that step by the event's
        /// increment, plus min/max labels. It needs UIData, and OK returns the text shown.
        /// </summary>
        private class TaskReadTune : TaskReadBase
        {
            private const int XOffSet = 5;
            private Button _btMore;
            private Button _btLess;
            private double _increment;

            public TaskReadTune(TpsCtrlTpx parent, TaskButton button, TpReadTuneEventArgs e)
                : base(parent, button, e)
            {
                try
                {
                    InitializeComponent();
                    InitializeHeaderIcon();
                    InitializeTextBox();
                    _lbText.Size = new Size(443, 220);
                    string strFormat = GetNumFormat(e.InstructionName);
                    _tbAnswer.Parent = _panel;
                    _tbAnswer.Location = new Point(XOffSet, 170);
                    _tbAnswer.Size = new Size(180, BUTTON_HEIGHT);
                    _tbAnswer.ReadOnly = true;
                    _tbAnswer.BackColor = Color.White;
                    _tbAnswer.Font = TpsFont.Font10b;
                    _increment = e.Increment;
                    _tbAnswer.Text = e.InitValue.ToString(strFormat, NFI_US);
                    _tbAnswer.SelectAll();
                    _miOk.Enabled = !(_tbAnswer.TextLength == 0);

                    // Min only sits at y 120. With both limits, min moves up to 80 and max sits at
                    // 120.
                    int y = 120;
                    int spaceBetweenLabel = 16;
                    if (e.MinValueEnabled)
                    {
                        if (e.MaxValueEnabled)
                        {
                            y = BUTTON_WIDTH;
                        }
                        Label lbMin = new Label();
                        Label lbMinValue = new Label();
                        lbMin.Font = TpsFont.Font9b;
                        lbMinValue.Font = TpsFont.Font10b;
                        lbMin.Location = new Point(XOffSet, y);
                        lbMinValue.Location = new Point(XOffSet, y + spaceBetweenLabel);
                        lbMinValue.Size = lbMin.Size = new Size(_panel.Width - BUTTON_OFFSET, 18);
                        lbMin.Text = _tpsRM.GetString("COMMON_TXT_MIN") + ":";

                        lbMinValue.Text = e.MinValue.ToString(strFormat, NFI_US);
                        _panel.Controls.Add(lbMin);
                        _panel.Controls.Add(lbMinValue);
                    }
                    if (e.MaxValueEnabled)
                    {
                        y = 120;
                        Label lbMax = new Label();
                        Label lbMaxValue = new Label();
                        lbMax.Font = TpsFont.Font9b;
                        lbMaxValue.Font = TpsFont.Font10b;
                        lbMax.Location = new Point(XOffSet, y);
                        lbMaxValue.Location = new Point(XOffSet, y + spaceBetweenLabel);
                        lbMaxValue.Size = lbMax.Size = new Size(_panel.Width - BUTTON_OFFSET, 18);
                        lbMax.Text = _tpsRM.GetString("COMMON_TXT_MAX") + ":";
                        lbMaxValue.Text = e.MaxValue.ToString(strFormat, NFI_US);
                        _panel.Controls.Add(lbMax);
                        _panel.Controls.Add(lbMaxValue);
                    }
                    _lbText.Text = e.UIData.Message;

                    // A zero step sets the initial button states and text.
                    UpdateValue(e.InitValue, 0);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TaskReadTune", ex);
                }
            }

            private void InitializeComponent()
            {
                _btLess = new Button();
                _btMore = new Button();

                _btLess.BackgroundImage = _tpsRM.GetImage("tpu-blueminus32.png");
                _btLess.Location = new Point(XOffSet, 210);
                _btLess.Size = new Size((int)(75 * 0.60), (int)(75 * 0.60));
                _btLess.Click += new EventHandler(Button_Click);

                _btMore.BackgroundImage = _tpsRM.GetImage("tpu-blueplus32.png");
                _btMore.Location = new Point(75, 210);
                _btMore.Size = new Size((int)(75 * 0.60), (int)(75 * 0.60));
                _btMore.Click += new EventHandler(Button_Click);
                _panel.Controls.Add(_btLess);
                _panel.Controls.Add(_btMore);
            }

            /// <summary>
            /// Adds the step and shows the result. Plus stays enabled only if one more step stays
            /// at or below the maximum, and minus only if one more step stays at or above the
            /// minimum. Example: max 10, increment 1: at 9 plus stays enabled, at 10 it is
            /// disabled. The comparison is made as float, so 0.1 + 0.2 against a maximum of 0.3
            /// passes.
            /// </summary>
            private void UpdateValue(double value, double increment)
            {
                try
                {
                    TpReadTuneEventArgs tuneArgs = (TpReadTuneEventArgs)_eArgs;
                    double tmp = value + increment;
                    if (tuneArgs.MaxValueEnabled)
                    {
                        _btMore.Enabled = (float)(tmp + _increment) <= (float)tuneArgs.MaxValue;
                    }
                    if (tuneArgs.MinValueEnabled)
                    {
                        _btLess.Enabled = (float)(tmp - _increment) >= (float)tuneArgs.MinValue;
                    }
                    string strFormat = GetNumFormat(_eArgs.InstructionName);
                    _tbAnswer.Text = tmp.ToString(strFormat, NFI_US);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "UpdateValue", e);
                }
            }

            /// <summary>
            /// The current value is reparsed from the box, which holds invariant-formatted text.
            /// </summary>
            private void Button_Click(object sender, EventArgs e)
            {
                try
                {
                    int factor = 1;
                    if (sender.Equals(_btLess))
                        factor = -1;
                    double value = double.Parse(_tbAnswer.Text, NFI_US);
                    UpdateValue(value, factor * _increment);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Button_Click", ex);
                }
            }

            protected override void Ok_Click(object sender, EventArgs e)
            {
                try
                {
                    _answer = _tbAnswer.Text;
                    OnAnswered(EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Ok_Click", ex);
                }
            }
        }

        #endregion TaskReadTune

        #region TaskReadStr

        /// <summary>
        /// String prompt with an ABC item that opens an on-screen keyboard; it needs UIData.
        /// Answers longer than 80 characters are refused with a warning, after which the keyboard
        /// reopens.
        /// </summary>
        private class TaskReadStr : TaskReadBase
        {
            private MenuItem _miABC;

            public TaskReadStr(TpsCtrlTpx parent, TaskButton button, TpReadStrEventArgs e)
                : base(parent, button, e)
            {
                
                try
                {
                    InitializeComponent();
                    InitializeTextBox();
                    InitializeHeaderIcon();
                    _lbText.Text = e.UIData.Message;
                    _tbAnswer.Text = e.InitString;
                    _miOk.Enabled = !(_tbAnswer.TextLength == 0);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TaskReadStr", ex);
                }
            }

            private void InitializeComponent()
            {
                _miABC = new MenuItem();

                _miABC.Text = _tpsRM.GetString("COMMON_TXT_FDLGABC");
                _miABC.Click += new EventHandler(ABC_Click);

                Menu.MenuItems.Clear();
                Menu.MenuItems.Add(_miABC);
                Menu.MenuItems.Add(_miOk);

                _panel.Paint += new PaintEventHandler(Panel_Paint);
            }

            private void Panel_Paint(object sender, PaintEventArgs e)
            {
                _tbAnswer.Focus();
            }

            /// <summary>
            /// Opens the keyboard with the current text, shifting its first panel down 7 px and
            /// placing it at y -47, the negative of _pnlPanels' top.
            /// </summary>
            private void ABC_Click(object sender, EventArgs e)
            {
                try
                {
                    AlphaPad aPad = new AlphaPad();

                    foreach (Control c in aPad.Controls)
                    {
                        if (c is System.Windows.Forms.Panel)
                        {
                            c.Top = c.Top + 7;
                            break;
                        }
                    }
                    aPad.Location = new Point(0, -47);
                    aPad.Closed += new EventHandler(APad_Closed);
                    aPad.SelectedText = _tbAnswer.Text;
                    aPad.ShowMe(this);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "ABC_Click", ex);
                }
            }

            /// <summary>
            /// Only an OK close copies the text back; the keyboard is disposed either way.
            /// </summary>
            private void APad_Closed(object sender, EventArgs e)
            {
                AlphaPad aPad = (AlphaPad)sender;
                try
                {
                    if (aPad.DialogResult == DialogResult.OK)
                    {
                        _tbAnswer.Text = aPad.SelectedText;
                        _miOk.Enabled = !(_tbAnswer.Text.Length == 0);
                    }
                    aPad.Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "APad_Closed", ex);
                }
            }

            protected override void Ok_Click(object sender, EventArgs e)
            {
                try
                {
                    _answer = _tbAnswer.Text;
                    // The limit reuses BUTTON_WIDTH, so 80 characters pass and 81 are refused.
                    if (_answer.Length > BUTTON_WIDTH)
                    {
                        GTPUMessageBox.Show(null , _messageOk, _tpsRM.GetString("VIEWSTATS_TXT_MSG"), _tpsRM.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                        return;
                    }
                    OnAnswered(EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Ok_Click", ex);
                }
            }

            /// <summary>
            /// Runs when the warning closes: reopens the keyboard with the too-long text so it can
            /// be edited.
            /// </summary>
            private void _messageOk(object sender, EventArgs e)
            {
                try
                {
                    AlphaPad aPad = new AlphaPad();
                    aPad.Location = new Point(0, -47);
                    aPad.Closed += new EventHandler(APad_Closed);
                    aPad.SelectedText = _tbAnswer.Text;
                    aPad.ShowMe(this);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "_messageok", ex);
                }
            }
        }

        #endregion TaskReadStr

        #region TaskReadList

        /// <summary>
        /// List prompt. It removes the base text label and side panel, and shows the items with
        /// optional 28 px images and buttons docked right. Without buttons, activating an item
        /// answers at once. With buttons, an item must be chosen first unless Cancel is pressed.
        /// Answers may also come from another view.
        /// </summary>
        private class TaskReadList : TaskReadBase
        {
            private ListView _listView;
            private ImageList _imageList;
            /// <summary>
            /// _buttonIndex is -1 and _buttonText empty until a button answers; an empty text tells
            /// Ctrl_Answered that the item was activated directly.
            /// </summary>
            internal DialogResult _dialogRes;
            internal int _buttonIndex;
            internal string _buttonText;

            public TaskReadList(TpsCtrlTpx parent, TaskButton button, TpReadListEventArgs e)
                : base(parent, button, e)
            {
                try
                {
                    InitializeComponent();
                    InitializeHeaderIcon();
                    _dialogRes = DialogResult.None;
                    _buttonIndex = -1;
                    _buttonText = string.Empty;
                    _lbText.Parent = null;
                    _lbText.Dispose();
                    _panel.Parent = null;
                    _panel.Dispose();
                    Menu.MenuItems.Clear();
                    string[] buttons;
                    if (e.UIData.ButtonTexts.Length != 0)
                        buttons = e.UIData.ButtonTexts;
                    else if (e.UIData.ButtonsEnabled)
                        buttons = GetButtonsTexts(e.UIData.Buttons);
                    else
                    {
                        buttons = new string[0];
                        // Without buttons the list grows 42 px and is raised above the command
                        // bar.
                        _listView.Height += 42;
                        _listView.BringToFront();
                    }
                    foreach (string res in buttons)
                    {
                        MenuItem mi = new MenuItem(res);
                        mi.DockToRight = true;
                        mi.Click += new EventHandler(Ok_Click);
                        Menu.MenuItems.Add(mi);
                    }

                    string imageName;
                    for (int i = 0; i < e.Texts.Count; i++)
                    {
                        DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(e.Texts[i]);
                        imageName = e.ImageNames[i];
                        if (imageName != string.Empty)
                        {
                            Image image = _tpsRM.GetImage(imageName);
                            if (image != null)
                            {
                                // ImageIndex is taken before the add, so it equals the new image's
                                // position.
                                item.ImageIndex = _imageList.Images.Count;
                                _imageList.Images.Add(image);
                            }
                        }
                        _listView.Items.Add(item);
                    }
                    // DefaultIndex is one-based and used only when buttons exist: 2 selects the
                    // second item, while 0 or a value past the end selects nothing.
                    if (buttons.Length != 0 && e.DefaultIndex != 0 && e.DefaultIndex <= _listView.Items.Count)
                    {
                        _listView.SelectedIndex = e.DefaultIndex - 1;
                    }
                    // With nothing selected, only a Cancel item stays enabled, so no other button
                    // can answer until an item is chosen.
                    if (_listView.SelectedIndex == -1)
                    {
                        foreach (MenuItem mi in Menu.MenuItems)
                        {
                            if (mi.Text == _tpsRM.GetString("COMMON_TXT_CANCEL"))
                            {
                                mi.Enabled = true;
                            }
                            else
                            {
                                mi.Enabled = false;
                            }
                        }
                    }

                    TafReflectionMessage message = new TafReflectionMessage("TPX_OP_MESSAGE", e.InstructionName, this);
                    message.Data = e;
                    TafReflector.SendTafReflectorMessage(message);

                    TafReflectorEventHandler evt = new TafReflectorEventHandler(TaskReadList_ReflectorMessage);
                    TafReflector.SubscribeCategory(null, evt, new string[] { "TPX_OP_MESSAGE_RESPONSE" });
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TaskReadList", ex);
                }
            }

            private void InitializeComponent()
            {
                _listView = new ListView();
                _imageList = new ImageList();
                _imageList.ImageSize = new Size(28, 28);

                _listView.Location = new Point(0, 75);
                _listView.Size = new Size(8 * BUTTON_WIDTH, 226);
                _listView.LargeImageList = _imageList;
                _listView.SmallImageList = _imageList;
                _listView.ItemActivate += new EventHandler(ListView_ItemActivate);
                _listView.ShowSelection = true;
                Controls.Add(_listView);
            }

            /// <summary>
            /// Without buttons, activation is the answer; with buttons, it enables them all and
            /// scrolls the item into view.
            /// </summary>
            private void ListView_ItemActivate(object sender, EventArgs e)
            {
                try
                {
                    if (Menu.MenuItems.Count == 0)
                    {
                        OnAnswered();
                    }
                    else
                    {
                        foreach (MenuItem mi in Menu.MenuItems)
                        {
                            mi.Enabled = true;
                        }
                        if (_listView.SelectedIndex != -1)
                            _listView.EnsureVisible(_listView.SelectedIndex);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "ListView_ItemActivate", ex);
                }
            }

            /// <summary>
            /// Answer is the selected index, or 0 when nothing is selected, so a Cancel without a
            /// selection reports item 1.
            /// </summary>
            private void OnAnswered()
            {
                try
                {
                    _answer = "0";
                    if (_listView.SelectedIndex != -1)
                        _answer = _listView.SelectedIndex.ToString();
                    OnAnswered(EventArgs.Empty);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "OnAnswer", e);
                }
            }

            private void TaskReadList_ReflectorMessage(object sender, TafReflectionMessage message)
            {
                try
                {
                    if (message.Category == "TPX_OP_MESSAGE_RESPONSE")
                    {
                        if (message.Message == "ILISTVIEW ANSWER")
                        {
                            OPMessageResponse response = message.Data as OPMessageResponse;
                            if (response.Originator == this)
                            {
                                _dialogRes = ParseDialogResult(response.ButtonText);
                                _buttonText = response.ButtonText;
                                _buttonIndex = response.ButtonIndex;
                                // A negative list index from another view is treated as item 0.
                                _answer = response.ListIndex < 0 ? "0" : response.ListIndex.ToString();
                                OnAnswered(EventArgs.Empty);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException(this, "TaskReadList_ReflectorMessage", e);
                }
            }
            protected override void Dispose(bool disposing)
            {
                if (!IsDisposed)
                {
                    TafReflectorEventHandler evt = new TafReflectorEventHandler(TaskReadList_ReflectorMessage);
                    TafReflector.UnsubscribeCategory(null, evt, new string[] { "TPX_OP_MESSAGE_RESPONSE" });
                    base.Dispose(disposing);
                }
            }

            /// <summary>
            /// Records which button was pressed (zero-based index, text and parsed result) before
            /// answering.
            /// </summary>
            protected override void Ok_Click(object sender, EventArgs e)
            {
                try
                {
                    MenuItem mi = (MenuItem)sender;
                    _buttonIndex = mi.Index;
                    _buttonText = mi.Text;
                    _dialogRes = ParseDialogResult(mi.Text);
                    OnAnswered();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Ok_Click", ex);
                }
            }
            /// <summary>
            /// List prompts show no history lines.
            /// </summary>
            public override void AddText(TpxEventArgs e, string text)
            {
            }
        }

        #endregion TaskReadList

        #region TaskWaitxPanel

        /// <summary>
        /// Wait-instruction panel: it fills the host with an expression panel initialised from the
        /// wait event. Its Answer is always empty, so it never produces an answer itself, and it
        /// ignores history text.
        /// </summary>
        private class TaskWaitxPanel : TaskPanel
        {
            private TpsCtrlExprsPanel _tpsWaitxPanel;

            public TaskWaitxPanel(TpsCtrlTpx parent, TaskButton button, TpWaitxEventArgs e)
                : base(parent, button, e)
            {
                try
                {
                    InitializeComponent();
                    _tpsWaitxPanel.Init(e);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "TaskWaitxPanel", ex);
                }
            }

            private void InitializeComponent()
            {
                _tpsWaitxPanel = new TpsCtrlExprsPanel();

                _tpsWaitxPanel.Location = new Point(2, 2);
                _tpsWaitxPanel.Dock = DockStyle.Fill;
                Dock = DockStyle.Fill;
                Controls.Add(_tpsWaitxPanel);
            }

            protected override void Dispose(bool disposing)
            {
                if (!IsDisposed)
                {
                    if (_tpsWaitxPanel != null)
                    {
                        _tpsWaitxPanel = null;
                    }
                    base.Dispose(disposing);
                }
            }

            public override string Answer
            {
                get
                {
                    return string.Empty;
                }
            }

            public override void AddText(TpxEventArgs e, string text)
            {
            }
        }
        #endregion
    }
    #endregion
}
