/*
 * Shows a wait condition as an indented, expandable list. Init reads an argument XML (header,
 * icon, image, message) and an expression XML, parses the expression into nested Expression and
 * Operand objects, and flattens it into rows. Every row gets the next integer key and is stored in
 * _listOfMerkerItems, a dictionary shared with the nested list view; only visible top-level rows
 * go straight into the list, and deeper rows are copied in when a plus row is expanded. While
 * groups are expanded, a one-shot threading timer marshals UpdateUIElements onto the UI thread,
 * which re-reads the linked expressions, hides, shows or inserts child rows, and then re-arms the
 * timer. Rows, tags and the key cursor of UpdateLatestValues are all matched by key, so the order
 * in which rows are built and later walked must stay the same.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using static DRAVEVIO.Robotics.Dcl.Rapid.Tpx;
using DRAVEVIO.Robotics.Tps.Controls;
using System.Threading;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Panel built through the internal constructor and filled by Init. The header strip sits on
    /// top, the list below it and the footer strip at the bottom, over a white background with
    /// divider lines that OnPaint draws from a cached bitmap.
    /// </summary>
    public class TpsCtrlExprsPanel : TpsControl, IDisposable
    {
        #region Internals

        /// <summary>
        /// One-space indent unit. InsertTreeListItem puts TreeSpaces, then SubSpaces, then one more
        /// TreeSpaces per level before a child's name, so a row under a level-0 parent gets four
        /// leading spaces and one under a level-1 parent five.
        /// </summary>
        internal const string TreeSpaces = " ";
        internal const string SubSpaces = TreeSpaces + TreeSpaces;

        #endregion

        #region Instance fields

        /// <summary>
        /// List view that shows the rows. It receives _listOfMerkerItems in InitializeComponent, so
        /// the panel and the list work on the same dictionary object.
        /// </summary>
        private TpsCtrlExprsPanel.TpsCtrlInfoTreeList _tpsTreeList;
        /// <summary>
        /// Last key handed out by DisplayExpression. It is incremented before use, so keys run 1,
        /// 2, 3 and so on without gaps; GetChildDetails relies on this when it walks from a
        /// parent's key up to the dictionary's count.
        /// </summary>
        private int _dictionaryKey;
        /// <summary>
        /// Top strip with the header text and icon. The bottom strip stays hidden until Init finds
        /// a row with a visualization warning, and Treelist_Click sets its text for the selected
        /// row.
        /// </summary>
        private TpsCtrlExpression _tpsCtrlHeader;
        private TpsCtrlExpression _tpsCtrlNotAnalysed;
        private TpsResourceManager _tpsRM;
        /// <summary>
        /// Side image named in the arguments. When it is present, DisplayArguments narrows the list
        /// and the header by its width, and ReCreateImage draws it at the top right.
        /// </summary>
        private Image _image;
        private int _locY;
        private object _lockObject = new object();
        private System.Drawing.Font _tpxFont;
        private System.Drawing.Font _tpxFontHeader;
        /// <summary>
        /// Current nesting depth, stamped on each row as Level by DisplayExpression. Only rows
        /// built at depth 0 go straight into the list, so every increment must be paired with a
        /// decrement; otherwise later top-level rows would never be added to the list.
        /// </summary>
        private int _expLevel;
        /// <summary>
        /// Left side of the last comparison seen by UpdateLatestValues. UpdateUIElements compares
        /// it with an expanded row's left side to decide whether that row's first comparison sits
        /// at the row's own key or at the key after it.
        /// </summary>
        private string _preText = string.Empty;
        private Dictionary<int, int> _dictCyclicBool;
        /// <summary>
        /// Latest comparison values that UpdateLatestValues collects for one expanded row, keyed
        /// like _listOfMerkerItems. Each value is a new item whose text is the value, a comma and
        /// the comparison text.
        /// </summary>
        private Dictionary<int, TpsCtrlInfoTreeListViewItem> _dictLatestElementsValue;
        /// <summary>
        /// Key cursor that UpdateLatestValues moves through the master store while walking a
        /// freshly read expression.
        /// </summary>
        private int _expLineStart;
        private string _expressionText = string.Empty;
        /// <summary>
        /// One-shot timer that drives polling. Its callback runs on a thread-pool thread, so
        /// TimerTick marshals the work to the UI thread; the delegate field keeps the callback
        /// referenced for as long as the panel lives.
        /// </summary>
        private System.Threading.Timer _timer;
        private TimerCallback timerDelegate;
        private int _timerIndex;
        /// <summary>
        /// When false, new rows are built disabled. Init clears it before adding the argument
        /// message lines and sets it again before building expression rows.
        /// </summary>
        private bool _eventsReg = true;
        /// <summary>
        /// Kind of the operand last checked by IsCyclicBoolOrCrossConnection. GetCyclinBoolExpr
        /// reads it to choose the request path, DisplayExpression copies it onto each row, and
        /// UpdateUIElements restores it from an expanded row before looking that row up again.
        /// </summary>
        private TpsCtrlExprsPanel.OperandCyclicCross CyclicCrossElement;
        /// <summary>
        /// Path and task name from the event arguments, used by GetCyclinBoolExpr to build request
        /// paths. While the path is empty, every lookup returns null and no operand counts as
        /// linked through a lookup.
        /// </summary>
        private string _path = string.Empty;
        private string _taskName = string.Empty;
        /// <summary>
        /// Number of the current top-level group, starting at 1. It advances after each top-level
        /// group is finished.
        /// </summary>
        private int _exprNo = 1;
        /// <summary>
        /// Delay in milliseconds used to re-arm the timer after each refresh.
        /// </summary>
        private int _pollTime = 1000;
        /// <summary>
        /// Double-buffer bitmap for OnPaint. It is rebuilt when the client size changes, and _dirty
        /// marks that it must be redrawn.
        /// </summary>
        private Bitmap _bitmapDlbBuf;
        private bool _dirty = true;
        /// <summary>
        /// Set by IsCyclicBool when the operand carries tp=1, after which GetCyclinBoolExpr puts
        /// _taskName into the request path. Callers reset it to false before each check so the flag
        /// does not carry over from a previous operand.
        /// </summary>
        private bool _isBelongToTask;

        #endregion
        
        /// <summary>
        /// Fonts are created before InitializeComponent because it assigns them to the child
        /// controls. The timer is created disarmed, with infinite due time and period, so nothing
        /// polls until a ChangeTimer call arms it.
        /// </summary>
        internal TpsCtrlExprsPanel()
        {
            this._tpsRM = new TpsResourceManager();
            _tpxFont = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Bold);
            _tpxFontHeader = new System.Drawing.Font("Courier New", 14F, System.Drawing.FontStyle.Bold);

            this.InitializeComponent();

            this.timerDelegate = new TimerCallback(this.TimerTick);
            this._timer = new System.Threading.Timer(timerDelegate, null, Timeout.Infinite, Timeout.Infinite);
            DeactivateTimer();
            this.Name = "WaitxExprsPnl";   
        }

        /// <summary>
        /// Builds the panel from one event: the argument XML first, then the expression XML.
        /// Message lines are added while _eventsReg is false, so they become disabled rows;
        /// expression rows are added with the flag set. A null event changes nothing. A
        /// GeneralException goes to HandleException and any other exception to GenerateException.
        /// </summary>
        internal void Init(TpWaitxEventArgs e)
        {
            ArgsInfo args = null;
            try
            {
                if (e != null)
                {
                    _locY = 0;
                    if (!String.IsNullOrEmpty(e.InputArgs))
                    {
                        args = new ArgsInfo(e._inputArgs);
                        this.InitializeText(args, e.InstructionName);
                        _eventsReg = false;
                        this.DisplayArguments(args);
                    }

                    // Path and task name are stored before parsing because every lookup of a
                    // linked expression during the build needs them.
                    if (!String.IsNullOrEmpty(e.InputExpr))
                    {
                        _path = e.Path;
                        _taskName = e.TaskName;
                        Expression expression = new Expression(null, e.InputExpr);
                        _eventsReg = true;
                        // When the root value is "1", no expression rows are built. Otherwise a
                        // logical root has its operands flattened by ReadOperand. A single
                        // comparison whose left side is an operand becomes either a linked group
                        // or one plain row.
                        if (expression.Value != "1")
                        {
                            if (expression.OperatorType == OperatorType.Logical)
                            {
                                this.ReadOperand(expression.Operands, false);
                            }
                            else if (expression.OperatorType == OperatorType.Conditional &&
                                expression.Operands[0] is Operand)
                            {
                                Operand operand = expression.Operands[0] as Operand;
                                // Reset before the check because IsCyclicBool only ever sets this
                                // flag to true.
                                this._isBelongToTask = false;
                                if (this.IsCyclicBoolOrCrossConnection(operand))
                                {
                                    this.DisplayCyclicBool(expression, operand);
                                }
                                else
                                {
                                    // GetOperands gives "left op right", and the root value
                                    // decides the row's warning and whether it is hidden. An empty
                                    // result, from a comparison without two plain operands, adds
                                    // no row.
                                    this.DisplayExpression(this.GetOperands(expression), false, false,
                                                            false, 0, expression.Value, Color.Green);
                                }
                            }
                        }

                        // The footer is shown at the first list row that carries one of the three
                        // warnings, and the scan stops there.
                        foreach (TpsCtrlInfoTreeListViewItem item in _tpsTreeList.Items)
                        {
                            if (item != null)
                            {
                                if (item.VisualizationWarning == VisualizationWarning.TooComplexToVisualize || item.VisualizationWarning == VisualizationWarning.CannotBeResolved || item.VisualizationWarning == VisualizationWarning.CannotBeVisualized)
                                {
                                    this._tpsCtrlNotAnalysed.Show();
                                    break;
                                }
                            }
                            else
                            {
                                this._tpsCtrlNotAnalysed.Hide();
                            }
                        }
                    }
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "Init", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "Init", ae);
            }
        }

        #region Display

        /// <summary>
        /// Sizes the list and the header around the optional side image, then shows the argument
        /// message as disabled black level-0 rows. Each message line takes a key in
        /// _listOfMerkerItems like any other row, so expression rows built afterwards get the keys
        /// that follow.
        /// </summary>
        private void DisplayArguments(ArgsInfo args)
        {
            try
            {
                int offsetX = 4;
                int offsetY = 85; 
                int iconOffset = 35;   
                bool isIconImage = false;

                // GetImage is called twice here and the second result is kept. Without an image
                // the list takes the full width.
                if (args.Image != String.Empty && this._tpsRM.GetImage(args.Image) != null)
                {
                    this._image = this._tpsRM.GetImage(args.Image);
                    if (this._image != null)
                    {
                        // Example: a panel 640 wide and 480 high with a 48-pixel image gives a
                        // list of 588 by 395 and a header 580 wide by 35.
                        this._tpsTreeList.Size = new Size(this.Width - this._image.Width - offsetX, this.Height - offsetY);
                        this._tpsCtrlHeader.Size = new Size(this.Width - this._image.Width - offsetX-8, iconOffset);
                        isIconImage = true;
                    }      
                }
                else
                {
                    this._tpsTreeList.Size = new Size(this.Width, this.Height-offsetY);
                }

                string[] msgArray = null;
                string message = args.Message;
                if (!String.IsNullOrEmpty(message))
                {
                    // A message that already contains newlines is split on them as it is;
                    // otherwise its words are wrapped.
                    if (message.IndexOf('\n') > -1)
                    {
                        msgArray = message.Split('\n');                        
                    }
                    else
                    {
                        // split the strings into lines - a hard-wired solution
                        List<string> listOfStrings = new List<string>();
                        StringBuilder tempString = new StringBuilder();

                        // Line limit in characters: 35 beside an icon image, 52 without. Each word
                        // is appended with a leading space, so every wrapped line starts with a
                        // space.
                        int lineLength = (isIconImage == true) ? 35 : 52;

                        string[] messages = message.Split(' ');

                        foreach (string msg in messages)
                        {
                            // We assume that the empty space is equal to one character
                            // We also limit number of lines
                            if (listOfStrings.Count <= 5)
                            {
                                // Example with limit 52 and ten-letter words: the buffer grows to
                                // 11, 22, 33 and 44 characters. The fifth word gives 10 + 44 + 1 =
                                // 55, which is over the limit, so the four-word line is flushed
                                // and the fifth word starts the next one.
                                if ((msg.Length + tempString.Length + 1) > lineLength)
                                {
                                    listOfStrings.Add(tempString.ToString());
                                    tempString.Remove(0, tempString.Length);
                                }

                                tempString.Append(" " + msg);
                            }
                        }

                        // Flushes the last partial line.
                        if (tempString.Length > 0)
                        {
                            listOfStrings.Add(tempString.ToString());
                            tempString.Remove(0, tempString.Length);
                        }
                        
                        if (listOfStrings.Count > 0)
                        {
                            msgArray = listOfStrings.ToArray();
                        }
                    }
                }

                if (msgArray != null && msgArray.Length > 0)
                {
                    for (int i = 0; i < msgArray.Length; i++)
                    {
                        // An empty string passes as the value, so the row has no warning and is
                        // not hidden.
                        this.DisplayExpression(msgArray[i], false, false, false, 0, string.Empty, Color.Black);
                    }
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "DisplayArguments", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "DisplayArguments", ae);
            }
        }

        #endregion

        #region Component
        /// <summary>
        /// Initializes the control
        /// </summary>
        private void InitializeComponent()
        {
            this._tpsCtrlHeader = new TpsCtrlExpression();
            this._tpsCtrlNotAnalysed = new TpsCtrlExpression();
            this._tpsTreeList = new TpsCtrlInfoTreeList(_listOfMerkerItems);
            //
            // _tpsCtrlHeader
            //
            this._tpsCtrlHeader.Height = 35;
            this._tpsCtrlHeader.Location = new System.Drawing.Point(8, 2);
            this._tpsCtrlHeader.Font = _tpxFontHeader;
            this._tpsCtrlHeader.ForeColor = System.Drawing.Color.FromArgb(109, 21, 65);
            this._tpsCtrlHeader.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
            this._tpsCtrlHeader.Image = null;
            //
            // _tpsCtrlNotAnalysed
            //
            this._tpsCtrlNotAnalysed.Height = 35;
            this._tpsCtrlNotAnalysed.Font = _tpxFontHeader;
            this._tpsCtrlNotAnalysed.ForeColor = System.Drawing.Color.Black;
            this._tpsCtrlNotAnalysed.Location = new System.Drawing.Point(8, this.Height-35);
            this._tpsCtrlNotAnalysed.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom;
            this._tpsCtrlNotAnalysed.Image = null;
            this._tpsCtrlNotAnalysed.Hide();
            //
            // _tpsTreelist
            //                                                    
            this._tpsTreeList.ForeColor = System.Drawing.Color.Green;            
            this._tpsTreeList.Font = _tpxFont;
            this._tpsTreeList.View = System.Windows.Forms.View.List;
            this._tpsTreeList.Name = "ViewInfoCtrlTreeList";
            this._tpsTreeList.Location = new System.Drawing.Point(0, 40);
            this._tpsTreeList.ItemActivate += new System.EventHandler(Treelist_Click);
            this._tpsTreeList.GotFocus += new System.EventHandler(_tpsTreeList_GotFocus);
            this._tpsTreeList.LostFocus += new System.EventHandler(_tpsTreeList_LostFocus);
            this._tpsTreeList.ShowSelection = true;
            this._tpsTreeList.SelectionEnabledOverScrollbuttons = true;
            this.BorderStyle = BorderStyle.FixedSingle;
            // 
            // ViewInfoCtrl
            // 
            this.Controls.Add(this._tpsCtrlHeader);
            this.Controls.Add(this._tpsTreeList); 
            this.Controls.Add(this._tpsCtrlNotAnalysed);
        }
        #endregion

        #region Update

        /// <summary>
        /// Walks a freshly read linked expression in the same order ReadOperand built its rows, so
        /// each comparison is paired with the key of its row. Comparisons are recorded in
        /// _dictLatestElementsValue, and nested logical groups are walked recursively. Only
        /// GeneralException is caught here; any other exception reaches the catch in
        /// UpdateUIElements and ends that whole refresh pass.
        /// </summary>
        private void UpdateLatestValues(List<object> operands)
        {
            try
            {
                for (int i = 0; i < operands.Count; i++)
                {
                    object operand = operands[i];
                    if (operand is Expression)
                    {
                        Expression expr = operand as Expression;
                        if (expr != null)
                        {
                            if (expr.OperatorType == OperatorType.Conditional)
                            {
                                // Only comparisons whose first operand is a plain operand take a
                                // key here, matching the rows ReadOperand and DisplayCyclicBool
                                // built for them.
                                if (expr.Operands[0] is Operand)
                                {
                                    string operandsText = this.GetOperands(expr);
                                    TpsCtrlInfoTreeListViewItem item = null;
                                    // If the row at the cursor is an or/xor separator, the cursor
                                    // moves past it to the comparison that follows.
                                    this._listOfMerkerItems.TryGetValue(_expLineStart, out item);
                                    if (item.IsOperator)
                                    {
                                        _expLineStart++;
                                    }
                                    // A new item stands in for the comparison; only its tag and
                                    // its text are read later.
                                    item = new TpsCtrlInfoTreeListViewItem(string.Empty);
                                    item.Tag = this._expLineStart;
                                    // Example: a comparison with value 0 and text "x = 1" is
                                    // stored as "0,x = 1". UpdateUIElements splits on the comma to
                                    // read the value.
                                    item.Text = expr.Value + "," + operandsText;
                                    this._dictLatestElementsValue.Add(this._expLineStart, item);
                                    // Only the part before the first '=' is kept, so for "x = 1"
                                    // _preText becomes "x " with its trailing space.
                                    string[] texts = operandsText.Split('=');
                                    this._preText = texts[0];
                                    // Every comparison takes one row in the master store; an "and"
                                    // separator takes none and an or/xor separator is stepped over
                                    // above. Advancing _expLineStart by 1 keeps it aligned with the
                                    // keys DisplayExpression handed out.
                                    _expLineStart++;

                                }
                            }
                            else if (expr.OperatorType == OperatorType.Logical)
                            {
                                // An "or" or "xor" nested under an "and" got an extra header row
                                // from ReadOperand through EvaluateExpression. That row is stepped
                                // over here so the keys stay aligned.
                                if ((expr.Operator == "or" || expr.Operator == "xor") && expr.Parent.Operator == "and")
                                {
                                    _expLineStart++;                                   
                                }
                                this.UpdateLatestValues(expr.Operands);
                            }
                        }
                    }
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "UpdateLatestValues", ae);
            }
        }
        
        /// <summary>
        /// Flattens the operands of a logical expression into rows. Each comparison gives one row
        /// with its own value. An or/xor group nested under and gets a header row, with its
        /// operands one level deeper. A linked operand becomes a group. After every operand except
        /// the last, the parent's operator is emitted as a separator row, which DisplayExpression
        /// drops for "and". isExpr is set when the operands belong to a linked group, and it gives
        /// the group header rows built here their plus image.
        /// </summary>
        private void ReadOperand(List<object> operands, bool isExpr)
        {
            try
            {
                for (int i = 0; i < operands.Count; i++)
                {
                    string operandsText = string.Empty;
                    string attribText = string.Empty;
                    string val = string.Empty;
                    // The last operand gets no separator row after it.
                    bool isLastElement = ((operands.Count-1) == i) ? true : false;
                    object operand = operands[i];
                    if (operand is Expression)
                    {
                        Expression expr = operand as Expression;                        
                        if (expr.OperatorType == OperatorType.Conditional)
                        {
                            if (expr.Operands[0] is Operand)
                            {
                                Operand leftOperand = expr.Operands[0] as Operand;
                                this._isBelongToTask = false;
                                // A linked comparison is shown by DisplayCyclicBool. operandsText
                                // stays empty, so the row call further down adds nothing for it.
                                if (IsCyclicBoolOrCrossConnection(leftOperand))
                                {
                                    this.DisplayCyclicBool(expr, leftOperand);
                                }
                                else
                                {
                                    operandsText = this.GetOperands(expr);
                                    val = expr.Value;
                                }
                                // attribText is the operator of the logical expression being
                                // walked, i.e. the operator that joins this operand to the next
                                // one.
                                attribText = expr.Parent.Operator;
                            }

                        }
                        else if (expr.OperatorType == OperatorType.Logical)
                        {
                            bool isEval = false;
                            // An or/xor group directly under and gets a header row with a plus
                            // image and value "0", so the row has no warning and is visible. Its
                            // operands are then built one level deeper.
                            if (EvaluateExpression(expr))
                            {
                                operandsText = string.Format("<{0}> = 1", this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_EXPRESSION"));
                                DisplayExpression(operandsText, isExpr, false, false, this._exprNo, "0", Color.Green);
                                operandsText = string.Empty;
                                isEval = true;

                                this._expLevel++;
                            }

                            // Recursion into the group; separator rows inside it use the group's
                            // own operator.
                            this.ReadOperand(expr.Operands, isExpr);

                            if (isEval)
                            {
                                this._expLevel--;
                            }

                            // Back at top level, the group number advances and the remaining rows
                            // of this walk are no longer built as part of a linked group.
                            if (this._expLevel == 0)
                            {
                                this._exprNo++;
                                isExpr = false;
                            }
                            attribText = expr.Parent.Operator;
                        }
                    }
                    else if (operand is Operand)
                    {
                        Operand bareOperand = operand as Operand;
                        this._isBelongToTask = false;
                        if (IsCyclicBoolOrCrossConnection(bareOperand))
                        {
                            // A linked bare operand becomes a row with its own name, followed by
                            // the linked expression: a single comparison as one more row, or a
                            // logical expression flattened one level deeper.
                            Expression innerExpr = this.GetCyclinBoolExpr(bareOperand.Text);
                            if (innerExpr != null)
                            {
                                this.DisplayExpression(bareOperand.Text, isExpr, false, false, this._exprNo, "0", Color.Green);
                                if (innerExpr.OperatorType == OperatorType.Conditional)
                                {
                                    this.DisplayExpression(this.GetOperands(innerExpr), false, false, true, this._exprNo,
                                                    innerExpr.Value, Color.Green);
                                }
                                else
                                {
                                    // The depth is raised around the recursion so that the linked
                                    // operands become children of the row above.
                                    this._expLevel++;
                                    this.ReadOperand(innerExpr.Operands, true);
                                    this._expLevel--;
                                }
                            }

                        }
                        else
                        {
                            // A plain bare operand is shown as its own text, with no value.
                            operandsText = bareOperand.Text;
                        }
                    }
                    bool alone = true;
                    // Under not, the operand is prefixed with "!" and no separator row follows it.
                    if (attribText == "not")
                    {
                        operandsText = "!" + operandsText;
                        alone = false;
                    }

                    // Adds the row built above. When operandsText is empty, as after a linked
                    // operand, DisplayExpression returns without using a key.
                    this.DisplayExpression(operandsText, false, false, isExpr, this._exprNo, val, Color.Green);
                    if (alone && !isLastElement)
                    {
                        // Separator rows use the header colour; this line also sets the panel's
                        // own ForeColor.
                        this.ForeColor = System.Drawing.Color.FromArgb(109, 21, 65);
                        this.DisplayExpression(attribText, false, true, isExpr, this._exprNo, val, this.ForeColor);
                    }
                }
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "ReadOperands", ae);
            }
        }

        /// <summary>
        /// Shows a comparison whose left operand is linked. The comparison row gets a plus image,
        /// and the linked expression is built one level deeper; when that expression is itself a
        /// linked comparison, the method recurses. If the linked expression cannot be read, the
        /// comparison is shown as a plain row. The group number advances only when a group header
        /// row was added.
        /// </summary>
        private void DisplayCyclicBool(Expression expr, Operand operand)
        {
            bool isExpr = false;
            try
            {
                // Looks up the linked expression again for this operand; for a signal,
                // IsCyclicBoolOrCrossConnection has already made the same request.
                Expression innerExpr = GetCyclinBoolExpr(operand.Text);
                if (innerExpr != null)
                {
                    DisplayExpression(GetOperands(expr), true, false, false, this._exprNo, expr.Value, Color.Green);
                    isExpr = true;
                    if (innerExpr.OperatorType == OperatorType.Conditional)
                    {
                        Operand childOperand = innerExpr.Operands[0] as Operand;
                        // The nested check sets CyclicCrossElement for the inner operand, and the
                        // rows built after it carry that value.
                        if (IsCyclicBoolOrCrossConnection(childOperand))
                        {
                            // Each nested link adds one level.
                            this._expLevel++;
                            this.DisplayCyclicBool(innerExpr, childOperand);
                            this._expLevel--;
                        }
                        else
                        {
                            this._expLevel++;
                            DisplayExpression(GetOperands(innerExpr), false, false, true, this._exprNo,
                                            innerExpr.Value, Color.Green);
                            this._expLevel--;
                        }
                    }
                    else
                    {
                        this._expLevel++;
                        this.ReadOperand(innerExpr.Operands, true);
                        this._expLevel--;
                    }
                }
                else
                {
                    // Without a linked expression the comparison is a plain row, and the group
                    // number does not change.
                    DisplayExpression(GetOperands(expr), false, false, false, this._exprNo, expr.Value, System.Drawing.Color.Green);
                }
                if (isExpr)
                {
                    this._exprNo++;
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "DisplayCyclicBool", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "DisplayCyclicBool", ae);
            }
        }

        /// <summary>
        /// This method determines whether it is cyclic bool or cross connection
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        private bool IsCyclicBoolOrCrossConnection(Operand operand)
        {
            // Two cases count as linked: a Boolean operand whose attributes include cb=1, and a
            // signal operand for which GetCyclinBoolExpr returns an expression. For any other
            // operand, including a Boolean without cb=1, CyclicCrossElement keeps the value it
            // already had.
            bool isCb = false;
            if (operand.Type == OperandType.Boolean && IsCyclicBool(operand))
            {
                CyclicCrossElement = OperandCyclicCross.CyclicBool;
                isCb = true;
            }
            else if (operand.Type == OperandType.Signal) 
            {                
                CyclicCrossElement = OperandCyclicCross.CrossConnection;
                Expression innerExpr = this.GetCyclinBoolExpr(operand.Text);
                if (innerExpr == null)
                {
                    CyclicCrossElement = OperandCyclicCross.None;
                    isCb = false;
                }
                else
                {
                    isCb = true;
                }
            }
            return isCb;
        }

        /// <summary>
        /// Determines if the operand is Cyclic Bool
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        private bool IsCyclicBool(Operand operand)
        {
            // Scans every attribute: cb=1 marks the operand as a cyclic boolean, and tp=1 sets
            // _isBelongToTask as a side effect. Names and values are compared exactly, so a cb
            // attribute with any value other than "1" does not count.
            bool isCb = false;
            try
            {
                if (operand.HasAttributes)
                {
                    foreach (Attribute atr in operand.Attributes)
                    {
                        if (atr.Name == "cb" && atr.Value == "1")
                        {
                            isCb = true;
                        }
                        else if (atr.Name == "tp" && atr.Value == "1")
                        {
                            _isBelongToTask = true;
                        }
                    }
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "IsCyclicBool", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "IsCyclicBool", ae);
            }
            return isCb;
        }

        /// <summary>
        /// Reads a linked expression for the named operand from the controller command server and
        /// parses it. Returns null when _path is empty, when the call result is negative, or when
        /// the returned text contains the operand's own name. Callers treat null as not linked.
        /// </summary>
        private Expression GetCyclinBoolExpr(string operandText)
        {
            Expression innerExpr = null;

            try
            {
                string attributeValue;
                string reqAttribute = string.Empty;
                if (_path != string.Empty)
                {
                    // The text between the first '<' and the first '>' is replaced by CYCLIC_BOOL,
                    // and Replace changes every occurrence of that text in the path. Example:
                    // "/A/<T1>/" becomes "/A/<CYCLIC_BOOL>/", and for operand flag the request
                    // path is "/A/<CYCLIC_BOOL>/EXPR/flag".
                    int startIndex = _path.IndexOf('<');
                    int endIndex = _path.IndexOf('>');
                    int length = endIndex - (startIndex + 1);
                    string strTemp = _path.Replace(_path.Substring(startIndex + 1, length), "CYCLIC_BOOL");
                    // Cross connections use a different path: everything after the first
                    // occurrence of a fixed marker in the path is cut off, and "/<IO_CROSS>/EXPR/"
                    // plus the operand name is appended, so the bracket replacement above is not
                    // used.
                    if (CyclicCrossElement == OperandCyclicCross.CrossConnection)
                    {
                        startIndex = _path.IndexOf("RAPID");
                        endIndex = string.Format("RAPID").Length;
                        strTemp = _path.Remove(startIndex + endIndex, _path.Length - (startIndex + endIndex));
                        reqAttribute = strTemp + "/" + "<IO_CROSS>" + "/EXPR" + "/" + operandText;
                    }
                    else
                    {
                        // The task name goes between EXPR and the operand name only when the
                        // operand carried tp=1.
                        reqAttribute = (this._isBelongToTask == false) ?
                            string.Format("{0}{1}/{2}", strTemp, "EXPR", operandText) :
                            string.Format("{0}{1}/{2}/{3}", strTemp, "EXPR", _taskName, operandText);
                    }
                    
                    // Reads the Value attribute at the built path; the returned text is parsed as
                    // expression XML.
                    int result = DRAVEVIO.Robotics.Dcl.Controller.CallCmdServer(reqAttribute, "Value",
                        null, out attributeValue);
                    // A negative result means the call failed. A value that contains the operand's
                    // own name is rejected, which also keeps DisplayCyclicBool from recursing on a
                    // direct self-reference.
                    if (result > -1 && attributeValue.IndexOf(operandText) <= -1)
                    {
                        innerExpr = new Expression(null, attributeValue);
                    }
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "GetCyclinBoolExpr", ae);
            }
            return innerExpr;
        }

        /// <summary>
        /// True only for an or/xor expression whose parent is and. Such a group gets its own header
        /// row in ReadOperand, and UpdateLatestValues steps over that row in the same case. A root
        /// expression has no parent and never qualifies.
        /// </summary>
        private bool EvaluateExpression(Expression expr)
        {
            bool isEval = false;
            try
            {
                if (expr.Parent != null)
                {
                    string exprOperator = expr.Operator;
                    if (expr.Parent.Operator == "and")
                    {
                        if (exprOperator == "or" || exprOperator == "xor")
                        {
                            isEval = true;
                        }
                    }
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "EvaluateExpression", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "EvaluateExpression", ae);
            }
            return isEval;
        }
        
        /// <summary>
        /// Formats a comparison as "left op right" when it has exactly two plain operands; for
        /// example, operands x and 5 with op ge give "x &gt;= 5". Any other expression gives an
        /// empty string, for which DisplayExpression adds no row.
        /// </summary>
        private string GetOperands(Expression expr)
        {
            string outputExpr = string.Empty;
            try
            {
                if (expr.Operands.Count == 2 &&
                    expr.Operands[0] is Operand && expr.Operands[1] is Operand)
                {
                    Operand operand1 = expr.Operands[0] as Operand;
                    Operand operand2 = expr.Operands[1] as Operand;
                    outputExpr = String.Format("{0} {1} {2}",
                                    operand1.Text, expr.Operator, operand2.Text);
                }
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "GetOperands", ae);
            }
            return outputExpr;
        }

        /// <summary>
        /// Creates one row. Empty text and "and" separators are skipped without using a key.
        /// Otherwise the next key is taken, and the item is stored under it in _listOfMerkerItems
        /// whether it is shown or not. The value argument sets the warning and hides the row when
        /// it is "1". isExpr gives the row a plus image, isOperator turns its text into a dashed
        /// separator line, and a warning adds a trailing "*". Visible rows at depth 0 go into the
        /// list at once, with three extra leading spaces; the others wait for an expansion.
        /// </summary>
        private void DisplayExpression(string text, bool isExpr, bool isOperator,
                bool isExprItem, int exprNo, string cannotBeVisualized, Color foreColor)
        {
            try
            {
                if (text == string.Empty || (isOperator && text == "and"))
                {
                    return;
                }
                _dictionaryKey++;
                TpsCtrlInfoTreeListViewItem item = new TpsCtrlInfoTreeListViewItem(TreeSpaces);
                item.Level = this._expLevel;
                item.VisualizationWarning = this.GetVisualizeState(cannotBeVisualized);
                // The value "1" hides the row. Every other value, including an empty one and the
                // warning codes, leaves it visible.
                item.IsValidToShow = (cannotBeVisualized == "1") ? false : true;

                item.IsOperator = isOperator;
                if (isExpr)
                {
                    item.ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.plusImage;
                    item.Text = text;
                }
                else if (isOperator)
                {
                    // Any operator other than or, compared case-insensitively, gets the xor text.
                    item.Text = string.Format("---{0}----------------------------------",
                       (text.ToLower() == "or") ? this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_ORGATE") :
                        this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_XORGATE"));
                }
                else
                {
                    if (item.VisualizationWarning == VisualizationWarning.TooComplexToVisualize ||
                        item.VisualizationWarning == VisualizationWarning.CannotBeResolved ||
                        item.VisualizationWarning == VisualizationWarning.CannotBeVisualized)
                    {
                        text = string.Format("{0}*", text);
                    }
                    item.Text = text;
                }

                // The row keeps the link kind that was current when it was built; UpdateUIElements
                // reads it back before a lookup.
                item.CyclicCrossElement = CyclicCrossElement;
                item.IsNewImage = true;
                if (item != null && this._expLevel == 0 && item.IsValidToShow == true)
                {
                    item.Text = "   " + item.Text;
                    this._tpsTreeList.Items.Add(item);
                }

                // Separators, and message lines added while _eventsReg is false, are disabled so
                // they cannot be activated.
                if (isOperator || !_eventsReg)
                {
                    item.Enabled = false;
                }
                else
                {
                    item.Enabled = true;
                }

                item.IsNewImage = true;

                // The tag equals the dictionary key; UpdateUIElements, ExpandItem and
                // GetChildDetails find rows by it.
                item.Tag = this._dictionaryKey;
                this._listOfMerkerItems.Add(this._dictionaryKey, item);
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "DisplayExpressions", ae);
            }
        }

        /// <summary>
        /// Maps the expression value codes "-1", "-2" and "-3" to the three warnings. Any other
        /// value, such as "0" or "1", gives None.
        /// </summary>
        private VisualizationWarning GetVisualizeState(string visualizeState)
        {
            VisualizationWarning warning = VisualizationWarning.None;
            try
            {
                switch (visualizeState)
                {
                    case "-1":
                        warning = VisualizationWarning.CannotBeVisualized;
                        break;

                    case "-2":
                        warning = VisualizationWarning.CannotBeResolved;
                        break;

                    case "-3":
                        warning = VisualizationWarning.TooComplexToVisualize;
                        break;
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "GetVisualizeState", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "GetVisualizeState", ae);
            }
            return warning;
        }
        #endregion

        #region Initialise text
        /// <summary>
        /// This method initialises gui elements like the Header text, skull text 
        /// and the image.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="instName"></param>
        private void InitializeText(ArgsInfo args, string instName)
        {
            // Sets the header text, the header icon and the footer text for a new argument set. An
            // empty header falls back to a resource text, except for the UIMsgWrite instruction,
            // which gets no header. Clearing _listOfExpandItems keeps the timer refresh from
            // acting on expanded rows of earlier content.
            try
            {
                string headerText = string.Empty;
                if (String.IsNullOrEmpty(args.Header))
                {
                    headerText = (instName == "UIMsgWrite") ? string.Empty :
                            this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_CONDITIONNOTMET");
                }
                else
                {
                    headerText = args.Header;
                }

                this._tpsCtrlHeader.Text = headerText;
                this._tpsCtrlHeader.Image = this.GetIconImage(args.Icon);
                this._tpsCtrlNotAnalysed.Text = string.Format("*{0}", this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_INFO"));
                this._expressionText = this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_EXPRESSION");
                _listOfExpandItems.Clear();
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "InitializeText", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "InitializeText", ae);
            }
        }

        /// <summary>
        /// This method gets the respective image from TpsResourceManager.
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        private Image GetIconImage(int icon)
        {
            // Icon values 1, 2 and 3 select one of three fixed image names. Any other value leaves
            // the name empty before the lookup.
            string imageName = string.Empty;
            try
            {
                switch (icon)
                {
                    case 1:
                        imageName = "tpu-information32.png";
                        break;

                    case 2:
                        imageName = "tpu-waringSign32.png";
                        break;

                    case 3:
                        imageName = "tpu-error32.png";
                        break;
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "GetIconImage", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "GetIconImage", ae);
            }
            return this._tpsRM.GetImage(imageName);
        }
        #endregion

        #region Image call

        /// <summary>
        /// Paints the panel background into the double buffer: a white fill, a line under the
        /// header at y 38, the side image at the top right with magenta as its transparent colour,
        /// and a second line under the list. Example: with a list 395 high, the second line is
        /// drawn at y 433.
        /// </summary>
        private void ReCreateImage(Graphics g)
        {
            try
            {
                using (SolidBrush sb = new SolidBrush(Color.White))
                {
                    g.FillRectangle(sb, this.ClientRectangle);
                }

                int offsetX = 4; 
                int iconOffset = 38;
                int sizeOfTheHeader = iconOffset + _tpsTreeList.Height;

                if (this._image != null)
                {
                    // With an image, the header line stops where the image begins.
                    g.DrawLine(new Pen(Color.Black, 1), 0, iconOffset, this.Width - this._image.Width - offsetX,iconOffset );
                    Rectangle rect = new Rectangle(this.Width - this._image.Width - offsetX, 0, this._image.Width, this._image.Height);

                    ImageAttributes imageAttributes = new ImageAttributes();
                    imageAttributes.SetColorKey(Color.Magenta, Color.Magenta);

                    g.DrawImage(this._image, rect, 0, 0,  this._image.Width, this._image.Height,
                                GraphicsUnit.Pixel, imageAttributes);                    
                }
                else
                {
                    g.DrawLine(new Pen(Color.Black, 1), 0, iconOffset, this.Width, iconOffset);
                }

                g.DrawLine(new Pen(Color.Black, 1), 0, sizeOfTheHeader, this.Width, sizeOfTheHeader);
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "ReCreateImage", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "ReCreateImage", ae);
            }
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Timer refresh, run on the UI thread. For each expanded row it reads the linked
        /// expression named by the row's left side, gathers the latest comparison values with
        /// UpdateLatestValues, and brings the rows into line. A comparison with value "1" is hidden
        /// and removed; any other value is shown, either by rewriting the row in place or by
        /// expanding the group again. Nothing happens unless some row is expanded and rows exist.
        /// </summary>
        internal void UpdateUIElements(object sender, EventArgs args)
        {
            try
            {           
                if (_listOfExpandItems.Count > 0 && this._listOfMerkerItems.Count > 0)
                {
                    if (this._dictLatestElementsValue == null)
                    {
                        this._dictLatestElementsValue = new Dictionary<int, TpsCtrlInfoTreeListViewItem>();
                    }
                    this._dictLatestElementsValue.Clear();
                    foreach (TpsCtrlInfoTreeListViewItem collapsedItem in _listOfExpandItems.Values)
                    {
                        bool isAdding = false;
                        // Cleared again for each row so that values gathered for one expanded row
                        // are not applied to the next.
                        this._dictLatestElementsValue.Clear();
                        this.CyclicCrossElement = collapsedItem.CyclicCrossElement;
                        // Example: the row text "   flag = 1" splits into "   flag " and " 1", and
                        // the trimmed "flag" names the linked expression.
                        string[] expr = collapsedItem.Text.Split(new char[ ] { '=' });
                        Expression rootExpr = GetCyclinBoolExpr(expr[0].Trim());
                        if (rootExpr != null)
                        {
                            // When the left side differs from the last comparison seen, the first
                            // comparison is taken to sit at the row's key plus one; for example,
                            // tag 4 gives a start key of 5. _preText carries over from the
                            // previous row or the previous tick.
                            if (this._preText.Trim() != expr[0].Trim())
                            {
                                this._expLineStart = Convert.ToInt32(collapsedItem.Tag) + 1 ;
                            }
                            else
                            {
                                this._expLineStart = Convert.ToInt32(collapsedItem.Tag);
                            }
                            UpdateLatestValues(rootExpr.Operands);
                        }

                        if (this._dictLatestElementsValue.Count > 0)
                        {
                            foreach (KeyValuePair<int, TpsCtrlInfoTreeListViewItem> colapseItem in this._dictLatestElementsValue)
                            {
                                string[] latestElements = colapseItem.Value.Text.Split(',');
                                // boolVal is true when the row should be visible: "0,x = 1" gives
                                // true and "1,x = 1" gives false.
                                bool boolVal = (latestElements[0] == "1") ? false : true;
                                TpsCtrlInfoTreeListViewItem item = null;
                                this._listOfMerkerItems.TryGetValue(colapseItem.Key, out item);
                                // The row's visibility has changed since it was built or last
                                // refreshed.
                                if(item.IsValidToShow != boolVal)
                                {
                                    // Value "1": the matching list row is found by tag, marked
                                    // hidden, written back into the master store and removed from
                                    // the list.
                                    if (latestElements[0] == "1")
                                    {
                                        for (int i = 0; i < this._tpsTreeList.Items.Count; i++)
                                        {
                                            if (Convert.ToInt32(colapseItem.Value.Tag) == Convert.ToInt32(_tpsTreeList.Items[i].Tag))
                                            {
                                                TpsCtrlInfoTreeListViewItem itemList = null;
                                                // The minus image means the row is expanded. Its
                                                // first child row is hidden and removed before the
                                                // row itself. The child is removed first so that
                                                // index i still points to the parent.
                                                if (_tpsTreeList.Items[i].ImageIndex == (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage)
                                                {
                                                    itemList = (TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i + 1];
                                                    itemList.IsValidToShow = boolVal;
                                                    this._listOfMerkerItems[Convert.ToInt32(_tpsTreeList.Items[i].Tag) + 1] = itemList;
                                                    this._tpsTreeList.RemoveTreeListItem((TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i + 1]);
                                                }
                                                itemList = (TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i];
                                                itemList.IsValidToShow = boolVal;
                                                this._listOfMerkerItems[Convert.ToInt32(_tpsTreeList.Items[i].Tag)] = itemList;
                                                this._tpsTreeList.RemoveTreeListItem((TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i]);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any other value: the scan starts at the expanded row,
                                        // whose list index is saved in SelectedIndex for AddItems.
                                        // From there, a row with the same tag is rewritten in
                                        // place. Reaching a later tag, or a tag beyond the list's
                                        // count, means the row is missing, and the group is
                                        // rebuilt through AddItems.
                                        bool isResumed = false;
                                        for (int i = 0; i < this._tpsTreeList.Items.Count; i++)
                                        {
                                            if (((Convert.ToInt32(collapsedItem.Tag) == Convert.ToInt32(_tpsTreeList.Items[i].Tag)) || isResumed))
                                            {
                                                if (!isResumed)
                                                {
                                                    // First match: remember the expanded row's list
                                                    // index for AddItems.
                                                    collapsedItem.SelectedIndex = _tpsTreeList.Items[i].Index;
                                                }

                                                if (colapseItem.Value.Tag == _tpsTreeList.Items[i].Tag)
                                                {
                                                    TpsCtrlInfoTreeListViewItem row = (TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i];
                                                    row.IsValidToShow = (latestElements[0] == "1") ? false : true;
                                                    _tpsTreeList.EditTreeListItem(row);
                                                    isResumed = true;
                                                    break;
                                                }
                                                else if (Convert.ToInt32(colapseItem.Value.Tag) < Convert.ToInt32(_tpsTreeList.Items[i].Tag))
                                                {
                                                    AddItems(collapsedItem, colapseItem.Value, colapseItem.Key, boolVal);
                                                    break;
                                                }
                                                else if (Convert.ToInt32(colapseItem.Value.Tag) > _tpsTreeList.Items.Count)
                                                {
                                                    AddItems(collapsedItem, colapseItem.Value, colapseItem.Key, boolVal);
                                                    break;
                                                }
                                                // After the expanded row, each following list row is
                                                // compared in turn until a match or an insert point
                                                // is found.
                                                isResumed = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Visibility unchanged: a row that should show but is absent
                                    // from the list sets isAdding, and the group is expanded once
                                    // all values are processed. A later comparison in the same
                                    // pass can clear the flag again.
                                    if (boolVal)
                                    {
                                        isAdding = true;
                                        for (int i = 0; i < this._tpsTreeList.Items.Count; i++)
                                        {
                                            if (Convert.ToInt32(colapseItem.Value.Tag) == Convert.ToInt32(_tpsTreeList.Items[i].Tag))
                                            {
                                                isAdding = false;
                                                break;
                                            }
                                        }                                      
                                    }
                                }
                            }
                            if (isAdding == true)
                            {
                                this.ExpandItem(collapsedItem, false);
                            }
                        }
                        else
                        {
                            bool isAdded = false;
                            // No comparison values were gathered, for example when the linked
                            // expression could not be read or is a single comparison. The group's
                            // children start at the key after the row.
                            this._expLineStart = Convert.ToInt32(collapsedItem.Tag) + 1;
                            // A top-level linked expression with value "0" is not met. Its first
                            // child row is forced visible so that an expansion shows at least that
                            // line. If that key is missing, firstChild is null.
                            if (rootExpr != null && rootExpr.Parent == null && rootExpr.Value == "0")
                            {
                                TpsCtrlInfoTreeListViewItem firstChild = null;
                                this._listOfMerkerItems.TryGetValue(this._expLineStart, out firstChild);
                                if (!firstChild.IsValidToShow)
                                {
                                    firstChild.IsValidToShow = true;
                                }
                                this._listOfMerkerItems[this._expLineStart] = firstChild;
                                isAdded = true;
                            }
                            this.ExpandItem(collapsedItem, isAdded);
                        }
                    }
                }
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "UpdateUIElements", ae);
            }
            finally
            {
                // Re-arming only here keeps ticks from overlapping. After focus is lost the flag
                // is false, and polling stops until a click or regained focus arms the timer
                // again.
                if (_isTimerStart)
                {
                    this.ActivateTimer();
                }
            }
        }

        /// <summary>
        /// Expands an expanded row again when its children are missing from the list. The row is
        /// found by tag. If its key plus one is greater than the key of the last list row, it is
        /// rebuilt when it has visible direct children. Otherwise it is rebuilt when the next list
        /// row is not its first child and either that row is not a separator and children exist, or
        /// isSingalExpr forces it. Collapse before Expand removes any child rows still present, so
        /// none are duplicated.
        /// </summary>
        private void ExpandItem(TpsCtrlInfoTreeListViewItem expandItem, bool isSingalExpr)
        {
            try
            {
                for (int i = 0; i < this._tpsTreeList.Items.Count; i++)
                {
                    if (Convert.ToInt32(expandItem.Tag) == Convert.ToInt32(_tpsTreeList.Items[i].Tag))
                    {
                        this._tpsTreeList.SuspendLayout();
                        if (Convert.ToInt32(expandItem.Tag) + 1  > Convert.ToInt32(_tpsTreeList.Items[this._tpsTreeList.Items.Count - 1].Tag))
                        {
                            List<TpsCtrlInfoTreeListViewItem> itemList = this._tpsTreeList.GetChildDetails(this._listOfMerkerItems, expandItem);
                            if (itemList.Count > 0)
                            {
                                _tpsTreeList.Items[i].ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage;
                                this._tpsTreeList.Collapse((TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i], i);
                                this._tpsTreeList.Expand((TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i], i);
                            }
                            
                        }
                        else if (Convert.ToInt32(expandItem.Tag) + 1 != Convert.ToInt32(_tpsTreeList.Items[i+1].Tag))                     
                        {
                            TpsCtrlInfoTreeListViewItem item = null;
                            // The stored item for the next list row decides whether that row is a
                            // separator.
                            this._listOfMerkerItems.TryGetValue(Convert.ToInt32(_tpsTreeList.Items[i + 1].Tag), out item);

                            List<TpsCtrlInfoTreeListViewItem> itemList = this._tpsTreeList.GetChildDetails(this._listOfMerkerItems, expandItem);
                            if ((!item.IsOperator && itemList.Count > 0) || isSingalExpr)
                            {
                                _tpsTreeList.Items[i].ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage;
                                this._tpsTreeList.Collapse((TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i], i);
                                this._tpsTreeList.Expand((TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[i], i);
                            }
                        }
                        this._tpsTreeList.ResumeLayout(false);
                        break;
                    }
                }
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "ExpandItem", ae);
            }
        }

        /// <summary>
        /// Marks the stored row at key as visible or hidden, and the row after it too when the
        /// stored row shows the minus image, then rebuilds the expanded group. The rebuild uses
        /// expandItem.SelectedIndex, which UpdateUIElements records earlier in the same scan.
        /// </summary>
        private void AddItems(TpsCtrlInfoTreeListViewItem expandItem, TpsCtrlInfoTreeListViewItem expressionItem, int key, bool isValidToShow)
        {
            try
            {
                TpsCtrlInfoTreeListViewItem storedItem = null;
                this._listOfMerkerItems.TryGetValue(key, out storedItem);
                storedItem.IsValidToShow = isValidToShow;
                this._listOfMerkerItems[key] = storedItem;

                if (storedItem.ImageIndex == (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage)
                {
                    this._listOfMerkerItems.TryGetValue(key + 1 , out storedItem);
                    storedItem.IsValidToShow = isValidToShow;
                    this._listOfMerkerItems[key + 1] = storedItem;
                }

                expandItem.ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage;
                this._tpsTreeList.Collapse(expandItem, expandItem.SelectedIndex);
                this._tpsTreeList.Expand(expandItem, expandItem.SelectedIndex);
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "AddItems", ae);
            }
        }

        #endregion

        #region Timer
        /// <summary>
        /// Runs on a thread-pool thread. Invoke runs UpdateUIElements synchronously on the UI
        /// thread, so the lock is held until the refresh ends and a second tick waits for the
        /// first.
        /// </summary>
        private void TimerTick(object state)
        {
            lock (this._lockObject)
            {
                try
                {
                    this.Invoke(new EventHandler(UpdateUIElements), null, EventArgs.Empty);
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "TimerTick", ae);
                }
            }
        }

        /// <summary>
        /// Arms the next one-shot tick after _pollTime milliseconds.
        /// </summary>
        private void ActivateTimer()
        {
            try
            {
                this.ChangeTimer(this._pollTime);
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "ActivateTimer", ae);
            }
        }

        /// <summary>
        /// An infinite due time disarms the timer.
        /// </summary>
        private void DeactivateTimer()
        {
            try
            {
                this.ChangeTimer(Timeout.Infinite);
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "DeactivateTimer", ae);
            }
        }

        /// <summary>
        /// Does nothing once Dispose has cleared _timer.
        /// </summary>
        private void ChangeTimer(int timeout)
        {
            if (_timer != null)
            {
                // The period is always Timeout.Infinite, so every start is a one-shot. Polling
                // only goes on because UpdateUIElements re-arms the timer with the poll time in
                // its finally block while _isTimerStart is set; a click re-arms it with 0 for an
                // immediate refresh.
                _timer.Change(timeout, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Set while this panel polls; its losing focus stops the re-arming that its refresh
        /// depends on.
        /// </summary>
        private bool _isTimerStart = true;
        /// <summary>
        /// This panel's expanded rows. InitializeText clears it whenever a new argument set is
        /// shown. Keys are item tags.
        /// </summary>
        private Dictionary<int, TpsCtrlInfoTreeListViewItem> _listOfExpandItems = new Dictionary<int, TpsCtrlInfoTreeListViewItem>();
        /// <summary>
        /// Master store of every row built, shown or hidden, keyed 1, 2, 3 in build order. Field
        /// initializers run before the constructor body, so the dictionary already exists when
        /// InitializeComponent passes it to the list view.
        /// </summary>
        private Dictionary<int, TpsCtrlInfoTreeListViewItem> _listOfMerkerItems = new Dictionary<int, TpsCtrlInfoTreeListViewItem>();

        /// <summary>
        /// Losing focus while rows are expanded cancels the pending tick and clears _isTimerStart,
        /// so no refresh re-arms the timer.
        /// </summary>
        private void _tpsTreeList_LostFocus(object sender, EventArgs e)
        {
            try
            {
                if (_listOfExpandItems.Count > 0)
                {
                    this.DeactivateTimer();
                    _isTimerStart = false;
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "_tpsTreeList_LostFocus", ae);
            }
        }

        /// <summary>
        /// Regaining focus while rows are expanded schedules a refresh after 300 ms and lets
        /// refreshes re-arm the timer again.
        /// </summary>
        private void _tpsTreeList_GotFocus(object sender, EventArgs e)
        {
            try
            {
                if (_listOfExpandItems.Count > 0)
                {
                    this.ChangeTimer(300);
                    _isTimerStart = true;
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.HandleException(this, "_tpsTreeList_GotFocus", ae);
            }
        }

        /// <summary>
        /// Handles activation of a row. The footer text changes to describe the row's warning. Then
        /// a plus row is expanded and remembered in _listOfExpandItems, and a minus row is
        /// collapsed and forgotten. The finally block asks for an immediate refresh and enables
        /// re-arming whatever happened before.
        /// </summary>
        private void Treelist_Click(object sender, EventArgs e)
        {
            try
            {
                TpsCtrlInfoTreeListViewItem item = ((TpsCtrlInfoTreeListViewItem)_tpsTreeList.Items[_tpsTreeList.SelectedIndex]);
                
                switch (item.VisualizationWarning)
                {
                    case  VisualizationWarning.CannotBeVisualized :
                        this._tpsCtrlNotAnalysed.Text = this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_CANNOTBEANALYSED");
                        break;

                    case VisualizationWarning.CannotBeResolved :
                         this._tpsCtrlNotAnalysed.Text = this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_CANNOTBERESOLVED");
                        break;

                    case VisualizationWarning.TooComplexToVisualize:
                        this._tpsCtrlNotAnalysed.Text = this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_TOOCOMPLEX");
                        break;

                    case VisualizationWarning.None:
                    default:                         
                        this._tpsCtrlNotAnalysed.Text = string.Format("*{0}", this._tpsRM.GetString("VIEWOPWND_TXT_WAITX_INFO"));
                        break;
                }
                // The strip redraws its buffer only on a size change or when this flag is set, so
                // without it the new text would not appear.
                this._tpsCtrlNotAnalysed.IsUpdateRequired = true;
                this._tpsCtrlNotAnalysed.Invalidate();

                // The selected row's image index decides between expand and collapse; rows without
                // a plus or minus image only update the footer.
                switch (this._tpsTreeList.SelectedItem.ImageIndex)
                {
                    case (int)TpsCtrlInfoTreeList.ImageIndexes.plusImage:
                        {
                            this._tpsTreeList.SuspendLayout();
                            TpsCtrlInfoTreeListViewItem itemTemp = null;
                            // Only the first expansion of a key stores the master item, with the
                            // plus image, in _listOfExpandItems; later clicks reuse that entry.
                            _listOfExpandItems.TryGetValue(Convert.ToInt32(_tpsTreeList.SelectedItem.Tag), out itemTemp);
                            if (itemTemp == null)
                            {
                                this._listOfMerkerItems.TryGetValue(Convert.ToInt32(_tpsTreeList.SelectedItem.Tag), out itemTemp);
                                itemTemp.ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.plusImage;
                                _listOfExpandItems.Add(Convert.ToInt32(_tpsTreeList.SelectedItem.Tag), itemTemp);
                            }
                            
                            this._tpsTreeList.SelectedItem.ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage;
                            this._tpsTreeList.Expand((TpsCtrlInfoTreeListViewItem)this._tpsTreeList.SelectedItem, this._tpsTreeList.SelectedIndex);

                            // When the row is more than nine rows below the first visible one, the
                            // list scrolls down two rows.
                            if ((this._tpsTreeList.SelectedIndex - this._tpsTreeList.CurrentScrollIndex) > 9)
                            {
                                this._tpsTreeList.ScrollDown(2);
                            }
                            this._tpsTreeList.ResumeLayout(false);
                        }
                        break;

                    case (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage:
                        {
                            // Removing the key keeps the timer refresh from expanding this group
                            // again.
                            _listOfExpandItems.Remove(Convert.ToInt32(_tpsTreeList.SelectedItem.Tag));
                            this._tpsTreeList.SelectedItem.ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.plusImage;
                            this._tpsTreeList.Collapse((TpsCtrlInfoTreeListViewItem)this._tpsTreeList.SelectedItem, this._tpsTreeList.SelectedIndex);
                        }
                        break;
                }
            }
            catch (Exception ae)
            {
                ExceptionHelp.HandleException(this, "Treelist_Click", ae);
            }
            finally
            {
                // A zero due time runs a refresh at once, whichever branch ran above.
                this.ChangeTimer(0);
                _isTimerStart = true;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The parent's dispose runs this too. The timer is disposed here, which stops further ticks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the children, fonts, side image and timer once, then calls the base
            // dispose. A GeneralException is passed to ReThrowException and any other exception to
            // GenerateException.
            try
            {
                //Release only once
                if (!IsDisposed)
                {
                    //Child controls
                    if (this._tpsTreeList != null)
                    {
                        // Child controls are disposed before the fonts they were given.
                        this._tpsTreeList.Dispose();
                        this._tpsTreeList = null;
                    }
                    if (this._tpsCtrlHeader != null)
                    {
                        this._tpsCtrlHeader.Dispose();
                    }

                    if (this._tpsCtrlNotAnalysed != null)
                    {
                        this._tpsCtrlNotAnalysed.Dispose();
                    }

                    // Generic object
                    if (this._tpsRM != null)
                    {
                        this._tpsRM = null;
                    }

                    if (this._image != null)
                    {
                        this._image.Dispose();
                    }

                    if (this._tpxFont != null)
                    {
                        this._tpxFont.Dispose();
                    }

                    if (this._tpxFontHeader != null)
                    {
                        this._tpxFontHeader.Dispose();
                    }

                    if (this._bitmapDlbBuf != null)
                    {
                        this._bitmapDlbBuf = null;
                    }

                    if (this._timer != null)
                    {
                        this._timer.Dispose();
                        this._timer = null;
                    }
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException ae)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", ae);
            }
            catch (Exception ae)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ae);
            }
        }

        #endregion

        /// <summary>
        /// Draws the cached background bitmap, then runs the base paint. The bitmap is rebuilt and
        /// redrawn only when the client size changes.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            if(_bitmapDlbBuf == null || _bitmapDlbBuf.Size != ClientSize)
            {
                if(_bitmapDlbBuf != null)
                {
                    _bitmapDlbBuf.Dispose();
                }
                _bitmapDlbBuf = new Bitmap(ClientSize.Width, ClientSize.Height);
                _dirty = true;
            }
            if(_dirty)
            {
                using(Graphics g = Graphics.FromImage(_bitmapDlbBuf))
                {
                    _dirty = false;
                   this.ReCreateImage(g);
                }
            }
            pe.Graphics.DrawImage(_bitmapDlbBuf, 0, 0);
            base.OnPaint(pe);
        }

        #region Operands

        /// <summary>
        /// Name and value of one XML attribute of an operand element.
        /// </summary>
        public class Attribute
        {
            public string Name;
            public string Value;

            public Attribute(string name, string val)
            {
                this.Name = name;
                this.Value = val;
            }
        }

        /// <summary>
        /// Arguments read from the argument XML. Fields start as empty strings and 0, so any
        /// element missing from the XML leaves its field at that value.
        /// </summary>
        public class ArgsInfo
        {
            private string _header;

            public string Header
            {
                get { return _header; }
                private set { _header = value; }
            }
            private int _icon;

            public int Icon
            {
                get { return _icon; }
                private set { _icon = value; }
            }
            private string _message;

            public string Message
            {
                get { return _message; }
                private set { _message = value; }
            }
            private string _image;

            public string Image
            {
                get { return _image; }
                private set { _image = value; }
            }

            public ArgsInfo()
            {
                this.Header = string.Empty;
                this.Icon = 0;
                this.Message = string.Empty;
                this.Image = string.Empty;
            }

            public ArgsInfo(string xml) : this()
            {
                this.ReadXml(xml);
            }

            /// <summary>
            /// Reads every element in document order. The header, msgarray, image and icon elements
            /// set their field from the element's text, and if one appears twice the later one
            /// wins. DTD processing is ignored and no resolver is set, so no external content is
            /// loaded. A parse error goes to HandleException, and the fields read so far are kept.
            /// </summary>
            private void ReadXml(string xml)
            {
                using (XmlTextReader reader = new XmlTextReader(new StringReader(xml)))
                {
                    try
                    {
                        reader.DtdProcessing = DtdProcessing.Ignore;
                        reader.XmlResolver = null;
                        reader.WhitespaceHandling = WhitespaceHandling.None;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name.Equals("header"))
                                {
                                    // ReadString returns the text content of the current element.
                                    this.Header = reader.ReadString();
                                }
                                else if (reader.Name.Equals("msgarray"))
                                {
                                    this.Message = reader.ReadString();
                                }
                                else if (reader.Name.Equals("image"))
                                {
                                    this.Image = reader.ReadString();
                                }
                                else if (reader.Name.Equals("icon"))
                                {
                                    // A non-integer icon value throws. The exception is caught
                                    // below, and the fields read before it are kept. ReadString
                                    // stops on the end tag, so the next element is not skipped.
                                    this.Icon = XmlConvert.ToInt32(reader.ReadString());
                                }
                            }
                        }
                    }
                    catch (Exception ae)
                    {
                        ExceptionHelp.HandleException(this, "ReadXml", ae);
                    }
                }
            }
        }

        /// <summary>
        /// Leaf of an expression: its element name gives Type, its XML attributes are copied into
        /// Attributes, and its element text becomes Text.
        /// </summary>
        public class Operand
        {
            private string _text;

            public string Text
            {
                get { return _text; }
                private set { _text = value; }
            }

            private OperandType _type;

            public OperandType Type
            {
                get { return _type; }
                private set { _type = value; }
            }

            private bool _hasAttr;

            public bool HasAttributes
            {
                get { return _hasAttr; }
                private set { _hasAttr = value; }
            }
            private List<Attribute> _attributes;

            public List<Attribute> Attributes
            {
                get { return _attributes; }
                private set { _attributes = value; }
            }

            public Operand()
            {
                this.Text = string.Empty;
                this.Type = OperandType.None;
                this.HasAttributes = false;
                this.Attributes = new List<Attribute>();
            }

            /// <summary>
            /// Expects the reader on the operand's start element; attributes are copied before the
            /// text is read.
            /// </summary>
            public Operand(XmlReader reader)
                : this()
            {
                // Type comes from the element name; for example, di gives Signal and num gives
                // Numeric.
                this.Type = XmlAttributeReader.GetOperandType(reader.Name);
                this.HasAttributes = reader.HasAttributes;
                if (this.HasAttributes)
                {
                    // Every attribute is copied, not only cb and tp.
                    for (int count = 0; count < reader.AttributeCount; count++)
                    {
                        reader.MoveToAttribute(count);
                        string name = reader.Name;
                        string value = reader.Value;
                        Attribute attr = new Attribute(name, value);
                        this.Attributes.Add(attr);
                    }
                }

                // Gets the operand text
                this.Text = XmlAttributeReader.GetOperandText(reader);
            }
        }

        /// <summary>
        /// This class represents expression evaluated by RAPID
        /// </summary>
        public class Expression
        {
            /// <summary>
            /// Raw XML this expression was parsed from.
            /// </summary>
            private string _input;
            private string _operator;

            public string Operator
            {
                get { return _operator; }
                private set { _operator = value; }
            }
            private string _value;

            public string Value
            {
                get { return _value; }
                private set { _value = value; }
            }
            private List<object> _operands;

            public List<object> Operands
            {
                get { return _operands; }
                private set { _operands = value; }
            }
            private OperatorType _operatorType;

            public OperatorType OperatorType
            {
                get { return _operatorType; }
                private set { _operatorType = value; }
            }
            private Expression _parent;

            public Expression Parent
            {
                get { return _parent; }
                private set { _parent = value; }
            }

            public Expression()
            {
                this.Operator = string.Empty;
                this.Value = string.Empty;
                this.Operands = new List<object>();
                this.Parent = null;
            }

            /// <summary>
            /// Parent is set before parsing, so every nested expression links back to the one that
            /// contains it. Parent is null only for a root, as created by Init and
            /// GetCyclinBoolExpr.
            /// </summary>
            public Expression(Expression parent, string xml) : this()
            {
                _input = xml;
                this.Parent = parent;
                this.ReadXml(_input);
            }

            /// <summary>
            /// Update this object with contents of the given xml reader.
            /// </summary>
            /// <param name="reader"></param>
            /// <returns></returns>
            private void ReadXml(XmlReader reader)
            {
                // If the reader is on an expr element, its op attribute sets OperatorType and
                // Operator and its val attribute sets Value. The loop then reads forward to the
                // end of input. Each nested expr is copied with ReadOuterXml and parsed as a
                // child, and each operand element becomes an Operand, so Operands holds direct
                // children only, in document order. Other elements are ignored.
                try
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "expr")
                    {
                        // Example: op="eq" with val="0" gives Conditional, "=" and value "0";
                        // op="and" gives Logical and "and".
                        string attribText = XmlAttributeReader.ReadAttributeValue(reader, "op");
                        this.OperatorType = XmlAttributeReader.GetOperatorType(attribText);
                        this.Operator = XmlAttributeReader.GetOperatorText(attribText);
                        this.Value = XmlAttributeReader.ReadAttributeValue(reader, "val");
                    }

                    bool canRead = true;
                    bool moreToRead = true;
                    while (moreToRead)
                    {
                        if (canRead)
                        {
                            moreToRead = reader.Read();
                        }
                        canRead = true;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                // ReadOuterXml already leaves the reader on the node after the
                                // nested element, so the next pass must not call Read again, or
                                // that node would be skipped.
                                case "expr":
                                    Expression subExpr = new Expression(this, reader.ReadOuterXml());
                                    this.Operands.Add(subExpr);
                                    canRead = false;
                                    break;

                                case "di":
                                case "do":
                                case "ai":
                                case "ao":
                                case "gi":
                                case "go":
                                case "lit":
                                case "txt":
                                case "num":
                                case "dnum":
                                case "bool":
                                case "string":
                                    // The twelve operand element names; each of them maps to a
                                    // type other than None in GetOperandType.
                                    Operand operand = new Operand(reader);
                                    this.Operands.Add(operand);
                                    break;
                            }
                        }
                    }
                }
                catch (GeneralException ae)
                {
                    ExceptionHelp.HandleException(this, "ReadXml", ae);
                }
                catch (Exception ae)
                {
                    ExceptionHelp.GenerateException(this, "ReadXml", ae);
                }
            }

            /// <summary>
            /// MoveToContent moves past any declaration to the root element before parsing starts.
            /// </summary>
            private void ReadXml(string txt)
            {
                try
                {
                    this._input = txt;
                    using (XmlTextReader reader = new XmlTextReader(new StringReader(this._input)))
                    {
                        try
                        {
                            reader.DtdProcessing = DtdProcessing.Ignore;
                            reader.XmlResolver = null;
                            reader.WhitespaceHandling = WhitespaceHandling.None;
                            reader.MoveToContent();
                            ReadXml(reader);
                        }
                        catch (Exception ae)
                        {
                            ExceptionHelp.HandleException(this, "ReadXml", ae);
                        }
                    }
                }
                catch (GeneralException ae)
                {
                    ExceptionHelp.HandleException(this, "ReadXml", ae);
                }
                catch (Exception ae)
                {
                    ExceptionHelp.GenerateException(this, "ReadXml", ae);
                }
            }
        }

        /// <summary>
        /// Reads the intent of each element or the value of attribute from each 
        /// sub-option
        /// </summary>
        internal static class XmlAttributeReader
        {
            private static Object _exceptionHandler;

            public static Object ExceptionHandler
            {
                get
                {
                    return _exceptionHandler;
                }
                private set
                {
                    _exceptionHandler = value;
                }
            }

            /// <summary>
            /// Reads the value of the required attribute
            /// </summary>
            /// <param name="reader">The reference of xml reader</param>
            /// <param name="attr">Name of the required attribute</param>
            /// <returns>It returns the value of the specified attribute</returns>        
            public static string ReadAttributeValue(XmlReader reader, string attr)
            {
                // Returns the attribute's value, or an empty string when the element has no
                // attributes or the named attribute is missing or empty.
                if (reader.HasAttributes)
                {
                    try
                    {
                        //Retrieves the value of the specified attribute
                        //and return its value.
                        string value = reader.GetAttribute(attr);


                        if (!string.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                return string.Empty;
            }

            /// <summary>
            /// This method reads the operand text from Xml String.
            /// </summary>
            /// <param name="reader"></param>
            /// <returns></returns>
            public static string GetOperandText(XmlReader reader)
            {
                // ReadString returns the element's text content, which becomes the operand's Text.
                try
                {
                    return reader.ReadString();
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            /// <summary>
            /// This method gets Operator text from string which has Xml format.
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static string GetOperatorText(string value)
            {
                // Maps the six comparison codes, in any letter case, to their symbols; for
                // example, "ge" gives ">=" and "ne" gives "<>". Any other value, such as and, or,
                // xor or not, is returned as given.
                string s = string.Empty;
                try
                {
                    switch (value.ToLower())
                    {
                        case "lt":
                            s = "<";
                            break;

                        case "le":
                            s = "<=";
                            break;

                        case "gt":
                            s = ">";
                            break;

                        case "ge":
                            s = ">=";
                            break;

                        case "ne":
                            s = "<>";
                            break;

                        case "eq":
                            s = "=";
                            break;

                        default:
                            s = value;
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                return s;
            }

            /// <summary>
            /// This method gets the operator type using the string.
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static OperatorType GetOperatorType(string value)
            {
                // The six comparison codes give Conditional. Every other value, including the
                // empty string returned for a missing op attribute, gives Logical.
                OperatorType operatorType = OperatorType.None;
                try
                {
                    switch (value.ToLower())
                    {
                        case "lt":
                        case "le":
                        case "gt":
                        case "ge":
                        case "ne":
                        case "eq":
                            operatorType = OperatorType.Conditional;
                            break;

                        default:
                            operatorType = OperatorType.Logical;
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                return operatorType;
            }

            /// <summary>
            /// This method gets the Operand type depending on the value that 
            /// has been passed.
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static OperandType GetOperandType(string value)
            {
                // Maps element names to operand kinds. The six signal names give Signal, and a
                // name that is not listed leaves None.
                OperandType operandType = OperandType.None;
                try
                {
                    switch (value.ToLower())
                    {
                        case "di":
                        case "do":
                        case "gi":
                        case "go":
                        case "ai":
                        case "ao":
                            operandType = OperandType.Signal;
                            break;

                        case "bool":
                            operandType = OperandType.Boolean;
                            break;

                        case "num":
                        case "dnum":
                            operandType = OperandType.Numeric;
                            break;

                        case "lit":
                            operandType = OperandType.Literal;
                            break;

                        case "string":
                            operandType = OperandType.String;
                            break;

                        case "txt":
                            operandType = OperandType.Text;
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                return operandType;
            }
        }

        /// <summary>
        /// There are three types of elements.
        /// 1) Variables( di, do, gi, go, ai, ao, string, bool, num, dnum )
        /// 2) Operator( lt, le, eq, ne, gt, ge)
        /// 3) Expression( expr)
        /// </summary>
        public enum OperandType
        {
            None,
            Signal,
            Boolean,
            Numeric,
            Literal,
            String,
            Text
        }

        /// <summary>
        /// This type determines the property of the parent operator.
        /// </summary>
        public enum OperatorType
        {
            /// <summary>
            /// Default until an expr element is parsed; ReadXml always sets Conditional or Logical.
            /// </summary>
            None, 
            /// <summary>
            /// This is applicable for inter "expr" elements
            /// if the parent expr element has more than one child expr 
            /// elements.
            /// </summary>
            Logical,
            /// <summary>
            /// This is applicable for expr elements whose parent is also an 
            /// expr element.
            /// </summary>
            Conditional
        }

     #endregion

        #region Tree List Control

        /// <summary>
        /// List view that shows the rows, paints plus and minus images over them, and inserts or
        /// removes the children of a row. Children come from the shared master store, found by
        /// walking the keys after the parent's key.
        /// </summary>
        private class TpsCtrlInfoTreeList : DRAVEVIO.Robotics.Tps.Windows.Forms.ListView
        {
            TpsResourceManager _tpsRM;
            /// <summary>
            /// Same dictionary object as the panel's _listOfMerkerItems.
            /// </summary>
            private Dictionary<int, TpsCtrlInfoTreeListViewItem> _listOfMerkerItems;
            Image _plusIcon;
            Image _minusIcon;

            /// <summary>
            /// Values stored in ImageIndex: plusImage (0) for a collapsed group and minusImage (1)
            /// for an expanded one. OnPaint draws no icon for any other value.
            /// </summary>
            internal enum ImageIndexes
            {
                plusImage,
                minusImage
            }

            public TpsCtrlInfoTreeList(Dictionary<int, TpsCtrlInfoTreeListViewItem> listOfMerkerItems)
            {
                try
                {
                    // The plus and minus icons are loaded once per list.
                    this._tpsRM = new TpsResourceManager();
                    this._plusIcon = _tpsRM.GetImage("tpu-expand.png");
                    this._minusIcon = _tpsRM.GetImage("tpu-collapse.png");
                    this._listOfMerkerItems = listOfMerkerItems;
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "TpsCtrlInfoTreeList", ae);
                }
            }

            /// <summary>
            /// Returns the visible direct children of a row. It walks keys from the row's key plus
            /// one and stops at the first row at the parent's level or above; hidden rows and
            /// deeper rows are passed over. Example: parent key 4 at level 0, with keys 5 (level
            /// 1), 6 (level 2), 7 (level 1) and 8 (level 0), gives 5 and 7 when they are visible.
            /// The walk reads the list's own dictionary, the same object every caller here passes
            /// in.
            /// </summary>
            public List<TpsCtrlInfoTreeListViewItem> GetChildDetails(Dictionary<int, TpsCtrlInfoTreeListViewItem> listOFItems, TpsCtrlInfoTreeListViewItem selectedItem)
            {
                List<TpsCtrlInfoTreeListViewItem> itemList = new List<TpsCtrlInfoTreeListViewItem>();
                try
                {
                    TpsCtrlInfoTreeListViewItem item = null;
                    int upperBound = 0;
                    int currentLevel = 0;
                    upperBound = Convert.ToInt32(selectedItem.Tag);
                    // The parent's level is read from the stored item, not from the list row.
                    currentLevel = this._listOfMerkerItems[Convert.ToInt32(selectedItem.Tag)].Level;
                    // The bound index <= Count works because keys run from 1 without gaps.
                    for (int index = upperBound + 1; index <= this._listOfMerkerItems.Count; index++)
                    {
                        if (this._listOfMerkerItems[index].Level <= currentLevel)
                        {
                            break;
                        }
                        if (this._listOfMerkerItems[index].IsValidToShow)
                        {
                            item = new TpsCtrlInfoTreeListViewItem(this._listOfMerkerItems[index].Text);
                            item = this._listOfMerkerItems[index];
                            if (this._listOfMerkerItems[index].Level == currentLevel + 1)
                            {
                                itemList.Add(item);
                            }
                        }
                    }
                }
                catch (Exception ae)
                {
                    throw ae;
                }
                return itemList;
            }

            protected override void Dispose( bool disposing )
            {
                try
                {
                    // Release only once
                    if (!IsDisposed)
                    {
                        if( disposing )
                        {
                            this._tpsRM = null;
                            if (this._listOfMerkerItems != null)
                            {
                                this._listOfMerkerItems = null;
                            }
                        }
                        base.Dispose( disposing );
                    }
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "Dispose", ae);
                }
            }
            /// <summary>
            /// Returns how many rows were inserted, or 0 after an error.
            /// </summary>
            public int Expand(TpsCtrlInfoTreeListViewItem selectedItem, int selectedIndex)
            {
                int count = 0;
                try
                {
                    count = this.ExpandItems(selectedItem, selectedIndex);
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "Expand", ae);
                }
                return count;
            }

            /// <summary>
            /// Removes the run of rows after selectedIndex that are deeper than the selected row.
            /// Each call recurses to the next row first and removes afterwards. Example: selected
            /// at 3, with deeper rows at 4 and 5 and a same-level row at 6. The call for index 5
            /// finds row 6 not deeper and stops; the call for 4 then removes row 5, and the call
            /// for 3 removes row 4.
            /// </summary>
            public void Collapse(TpsCtrlInfoTreeListViewItem selectedItem, int selectedIndex)
            {
                try
                {
                    if((selectedIndex + 1) < this.Items.Count &&
                        selectedItem.Level < ((TpsCtrlInfoTreeListViewItem)this.Items[selectedIndex + 1]).Level)
                    {
                        this.Collapse(selectedItem, (selectedIndex + 1));
                        this.Items.RemoveAt(selectedIndex + 1);
                    }
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "Collapse", ae);
                }
            }

            /// <summary>
            /// Inserts the visible direct children of the row at selectedIndex right below it, in
            /// key order. The inserted rows are new items copied from the stored ones, one level
            /// deeper than the list row, each carrying the tag of its stored row.
            /// </summary>
            internal int ExpandItems(TpsCtrlInfoTreeListViewItem selectedItem, int selectedIndex)
            {
                int count = 0;
                try
                {
                    selectedItem.IsNewImage = true;
                    List<TpsCtrlInfoTreeListViewItem> itemList = GetChildDetails(_listOfMerkerItems, selectedItem);
                    for(int index = 0; index < itemList.Count; index++)
                    {
                        if(itemList[index].IsValidToShow)
                        {
                            // The stored text is trimmed because InsertTreeListItem adds its own
                            // indent.
                            this.InsertTreeListItem(selectedItem.Level, itemList[index].Text.Trim(),
                                itemList[index].ImageIndex, " MerkerItems", itemList[index].Tag, count, selectedIndex, itemList[index].IsOperator);
                            count++;
                        }
                    }
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "ExpandItems", ae);
                }
                return count;
            }

            /// <summary>
            /// Replaces the list row at the item's index with a fresh copy of its text, level,
            /// image and tag, which makes the list redraw it. Separator rows stay disabled.
            /// </summary>
            internal void EditTreeListItem(TpsCtrlInfoTreeListViewItem selectedItem)
            {
                try
                {
                    TpsCtrlInfoTreeListViewItem item = new TpsCtrlInfoTreeListViewItem(selectedItem.Text);
                    ListViewSubItem subItem = new ListViewSubItem();
                    subItem.Text = "MerkerItem";
                    item.SubItems.Add(subItem);
                    item.Level = selectedItem.Level;
                    if(selectedItem.ImageIndex != -1)
                    {
                        item.ImageIndex = selectedItem.ImageIndex;
                    }
                    item.Tag = selectedItem.Tag;
                    this.Items[selectedItem.Index] = item;
                    if (selectedItem.IsOperator)
                    {
                        this.Items[selectedItem.Index].Enabled = false;
                    }
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "EditTreeListItem", ae);
                }
            }

            /// <summary>
            /// Builds the row text from TreeSpaces, SubSpaces and level + 1 further TreeSpaces
            /// before the name, so level 0 gives four leading spaces. The row goes after the parent
            /// and after the subCount rows already inserted for it, and gets the parent's level
            /// plus one.
            /// </summary>
            internal void InsertTreeListItem(int level, string sName, int imageIndex,
                string subtext, object Tag, int subCount, int selectedIndex, bool isOperator)
            {
                try
                {
                    StringBuilder itemName = new StringBuilder(TpsCtrlExprsPanel.TreeSpaces);
                    itemName.Append(TpsCtrlExprsPanel.SubSpaces);
                    
                    for (int index = level; index >=  0; index-- )
                    {
                        itemName.Append(TpsCtrlExprsPanel.TreeSpaces);
                    }
                    itemName.Append(sName);
                    TpsCtrlInfoTreeListViewItem item = new TpsCtrlInfoTreeListViewItem(itemName.ToString());
                    ListViewSubItem subItem = new ListViewSubItem();
                    subItem.Text = subtext;
                    item.SubItems.Add(subItem);
                    item.Level = level +1;
                    if (imageIndex != -1)
                    {
                        item.ImageIndex = imageIndex;
                    }
                    item.Tag = Tag;
                    item.IsNewImage = true;
                    this.Items.Insert(selectedIndex + 1 + subCount, item);

                    if (isOperator)
                    {
                        this.Items[selectedIndex + 1 + subCount].Enabled = false;
                    }
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "InsertTreeListItem", ae);
                }
            }
            
            private void AddTreeListItem(string sName, int imageIndex, string subtext, object Tag)
            {
                try
                {
                    TpsCtrlInfoTreeListViewItem item = new TpsCtrlInfoTreeListViewItem(TpsCtrlExprsPanel.TreeSpaces + sName);
                    ListViewSubItem subItem = new ListViewSubItem();
                    subItem.Text = subtext;
                    item.SubItems.Add(subItem);
                    item.Level = 0;
                    if(imageIndex != -1)
                    {
                        item.ImageIndex = imageIndex;
                    }
                    item.Tag = Tag;
                    this.Items.Add(item);
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "AddTreeListItem", ae);
                }
            }

            /// <summary>
            /// Removes by the item's current index, so the item must still be in the list.
            /// </summary>
            internal void RemoveTreeListItem(TpsCtrlInfoTreeListViewItem item)
            {
                try
                {
                    this.Items.RemoveAt(item.Index);
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "RemoveTreeListItem", ae);
                }
            }

            /// <summary>
            /// Draws plus and minus icons over the rows from the top visible one down, at x = level
            /// × 10 + 6 and y = (index − top index) × 32 + 5, which treats each row as 32 pixels
            /// high. Example: a level-1 row two rows below the top gets x 16 and y 69. Magenta
            /// pixels are transparent.
            /// </summary>
            protected override void OnPaint(PaintEventArgs pe)
            {
                try
                {
                    base.OnPaint(pe);
                    Image image = null;                   
                    Rectangle rectI = new Rectangle(0,0,0,0);
                    
                    ImageAttributes imageAttributes = new ImageAttributes();
                    imageAttributes.SetColorKey(Color.Magenta, Color.Magenta);

                    int pointX = 0;
                    int pointY = 0;
                    try
                    {
                        // Rows above the top visible row are passed over.
                        foreach (TpsCtrlInfoTreeListViewItem item in this.Items)
                        {
                            if (this.TopItem.Index <= item.Index)
                            {
                                image = null;
                                switch ((TpsCtrlInfoTreeList.ImageIndexes)item.ImageIndex)
                                {
                                    case TpsCtrlInfoTreeList.ImageIndexes.plusImage:
                                        image = this._plusIcon;
                                        break;

                                    case TpsCtrlInfoTreeList.ImageIndexes.minusImage:
                                        image = this._minusIcon;
                                        break;
                                }

                                if (image != null )
                                {                                  
                                    pointX = item.Level * 10 + 6;
                                    pointY = (item.Index - this.TopItem.Index) * 32 + 5;
                                    rectI.X = pointX;
                                    rectI.Y = pointY;
                                    rectI.Width = image.Width;
                                    rectI.Height = image.Height;
                                    pe.Graphics.DrawImage(image, rectI, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
                                    item.IsNewImage = false;
                                }
                            }
                        }
                    }
                    catch (Exception ae)
                    {
                        ExceptionHelp.HandleException(this, "OnPaint", ae);
                    }
                    imageAttributes.Dispose();
                }
                finally
                {
                    // Focus and Update run after every paint. Focusing the list when it was not
                    // focused raises GotFocus, which the panel handles by re-arming its timer when
                    // groups are expanded.
                    this.Focus();    
                    this.Update(); 
                }
            }
        }

        /// <summary>
        /// Row item with tree data: Level, visibility, separator flag, warning, link kind and, for
        /// an expanded row, the list index saved during a refresh.
        /// </summary>
        private class TpsCtrlInfoTreeListViewItem : DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem
        {
            public bool IsNewImage
            {
                get { return _isNewImage; }
                set { _isNewImage = value; }
            }
            public int SelectedIndex
            {
                get { return _selectedIndex; }
                set { _selectedIndex = value; }
            }
            public VisualizationWarning VisualizationWarning
            {
                get { return _visualizationWarning; }
                set { _visualizationWarning = value; }
            }
            
            public OperandCyclicCross CyclicCrossElement
            {
                get { return _cyclicCrossElement; }
                set { _cyclicCrossElement = value; }
            }

            private bool _isValidToShow;
            private bool _isOperator;
            private int _selectedIndex;
            private OperandCyclicCross _cyclicCrossElement;
            private VisualizationWarning _visualizationWarning;
            private bool _isNewImage;

            public bool IsValidToShow
            {
                get { return _isValidToShow; }
                set { _isValidToShow = value; }
            }

            public bool IsOperator
            {
                get { return _isOperator; }
                set { _isOperator = value; }
            }
            /// <summary>
            /// Level is -1 until the row is built.
            /// </summary>
            private int _level = -1;

            public int Level
            {
                get { return _level; }
                set { _level = value; }
            }

            public TpsCtrlInfoTreeListViewItem(string name)
                : base(name)
            {
            }
        }

        #endregion

        /// <summary>
        /// Kind of link behind a row, set by IsCyclicBoolOrCrossConnection; it chooses the request
        /// path in GetCyclinBoolExpr.
        /// </summary>
        public enum OperandCyclicCross
        {
            None,
            CyclicBool,
            CrossConnection,
        }

        /// <summary>
        /// The below are the gui texts that will shown for respective events
        /// </summary>
        
        public enum VisualizationWarning
        {
            /// <summary>
            /// Warnings for the expression values -1, -2 and -3, as mapped in GetVisualizeState.
            /// Each adds a "*" to the row and sets the footer text when the row is clicked.
            /// </summary>
            None,
            CannotBeVisualized,
            CannotBeResolved,
            TooComplexToVisualize
        }

        /// <summary>
        /// Owner-drawn strip used for the header and the footer: an optional image at the left and
        /// the text at (35, 6) in ForeColor, drawn through a cached bitmap.
        /// </summary>
        private class TpsCtrlExpression : TpsControl
        {
            private Bitmap _bitmapDlbBuf;
            private bool _dirty = true;

            /// <summary>
            /// Required designer variable.
            /// </summary>
            private System.ComponentModel.IContainer components;

            /// <summary>
            /// Forces the cached bitmap to be rebuilt on the next paint, after which OnPaint clears
            /// it. The setters of Text, Image and Font only store values and do not invalidate.
            /// </summary>
            public bool IsUpdateRequired
            {
                get { return this._isUpdateRequired; }
                set { this._isUpdateRequired = value; }
            }
            private bool _isUpdateRequired = false;

            public Image Image
            {
                get { return this._image; }
                set { this._image = value; }
            }
            private Image _image = null;

            public string Text
            {
                get { return this._text; }
                set { this._text = value; }
            }
            private string _text = string.Empty;

            public Font Font
            {
                get { return this._font; }
                set { this._font = value; }
            }
            private Font _font = null;

            public TpsCtrlExpression()
            {
                InitializeComponent();
                Image = null;
                Text = string.Empty;
            }

            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                // Font and Image are only dropped here, not disposed; the panel creates and
                // disposes the fonts itself.
                if (disposing && components != null)
                {
                    if (Font != null)
                    {
                        this.Font = null;
                    }

                    if (Image != null)
                    {
                        this.Image = null;
                    }

                    if (_bitmapDlbBuf != null)
                    {
                        _bitmapDlbBuf = null;
                    }

                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Left empty because OnPaint covers the whole client area with the cached bitmap.
            /// </summary>
            protected override void OnPaintBackground(PaintEventArgs e)
            {
                // Nothing to do
            }

            /// <summary>
            /// The bitmap is rebuilt when it is missing, when the client size changes or when
            /// IsUpdateRequired is set, and it is redrawn only then.
            /// </summary>
            protected override void OnPaint(PaintEventArgs pe)
            {
                try
                {
                    if (this._bitmapDlbBuf == null || this._bitmapDlbBuf.Size != this.ClientSize || IsUpdateRequired)
                    {
                        if (this._bitmapDlbBuf != null)
                        {
                            this._bitmapDlbBuf.Dispose();
                        }
                        this._bitmapDlbBuf = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
                        this._dirty = true;
                    }
                    if (this._dirty)
                    {
                        using (Graphics g = Graphics.FromImage(this._bitmapDlbBuf))
                        {
                            this._dirty = false;
                            this.ReCreateImage(g);
                        }
                    }
                    pe.Graphics.DrawImage(this._bitmapDlbBuf, 0, 0);
                    IsUpdateRequired = false;
                    base.OnPaint(pe);
                }
                catch (GeneralException ae)
                {
                    ExceptionHelp.HandleException(this, "OnPaint", ae);
                }
                catch (Exception ae)
                {
                    ExceptionHelp.HandleException(this, "OnPaint", ae);
                }
            }

            /// <summary>
            /// White fill, then the image at (0, -1) and the text at (35, 6) in the current
            /// ForeColor and Font.
            /// </summary>
            private void ReCreateImage(Graphics g)
            {
                try
                {
                    using (SolidBrush sb = new SolidBrush(Color.White))
                    {
                        using (SolidBrush sb1 = new SolidBrush(this.ForeColor))
                        {
                            using (SolidBrush sb2 = new SolidBrush(Color.FromArgb(0, 172, 182)))
                            {
                                Rectangle rectBody = this.ClientRectangle;
                                g.FillRectangle(sb, rectBody);
                                rectBody.X = 32;
                                Pen pen = new Pen(this.ForeColor, 3);
                                g.FillRectangle(sb, rectBody);
                                g.FillRectangle(sb, 0, 0, 32, base.Height);
                                if (this.Image != null)
                                {
                                    g.DrawImage(this.Image, 0, -1);
                                }
                                g.DrawString(this.Text, this.Font, sb1, 35, 6);
                                pen.Dispose();
                            }
                        }
                    }
                }
                catch (GeneralException ae)
                {
                    ExceptionHelp.HandleException(this, "ReCreateImage", ae);
                }
                catch (Exception ae)
                {
                    ExceptionHelp.GenerateException(this, "ReCreateImage", ae);
                }
            }

            #region Component Designer generated code
            /// <summary>
            /// Required method for Designer support - do not modify
            /// the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent()
            {
                this.components = new System.ComponentModel.Container();
                this.SuspendLayout();
                // 
                // TpsCtrlExpression
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
                this.Size = new System.Drawing.Size(150, 28);
                this.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
                this.BackColor = System.Drawing.Color.White;
                this.ResumeLayout(false);
            }
            #endregion
        }
    }

}
