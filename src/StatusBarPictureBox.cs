/*
 * Draws a controller status bar and serves as the button whose launched form shows the event log
 * beneath it. Callers push display strings, flags, the operating mode and mechanical unit states
 * through setters. Only the system name, controller name and IP setters rebuild the width-fitted
 * identity text and request a repaint, so other changes appear at the next paint. OnPaint picks a
 * layout from StatusBarState and draws it over a pressed or normal background image, which
 * InitImages must supply first. The CreateForm and GetNewFormPos overrides put the parent's event
 * bar in a StatusBarForm placed just below this bar's height under the top-level control's origin.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Resources;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Controllers.MotionDomain;
    using DRAVEVIO.Robotics.Dcl;
    using static DRAVEVIO.Robotics.Dcl.Controller;
    using static DRAVEVIO.Robotics.Dcl.EventLog;
    using DRAVEVIO.Robotics.Dcl.IOSystem;
    using static DRAVEVIO.Robotics.Dcl.Jogging;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using DRAVEVIO.Robotics.Dcl.SystemInfo;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    internal class StatusBarPictureBox : TacFormLauncherBase
    {
        private TpsResourceManager _tpsRM;
        /// <summary>
        /// Identity text built by UpdateControllerIdentity from the system name and either the
        /// controller name or the IP. It is drawn on the second row of the StatusInfo layout and is
        /// empty whenever the system name is empty.
        /// </summary>
        private string _strRCIdentity;
        private string _strExecutionMode;
        private string _strOperatingMode;
        private string _strMessageText;
        private string _strControllerState;
        private string _strSpeed;
        /// <summary>
        /// Alert text for the RemoteAccessInfo layout. Painting that layout shortens it in place.
        /// The constructor leaves it null, so it must be set before that layout is painted.
        /// </summary>
        private string _strAlertmsg;
        private MessageBoxIcon _messageIcon;
        /// <summary>
        /// Selects which layout OnPaint draws. A value outside the five handled cases draws only
        /// the background image.
        /// </summary>
        private StatusBarStates _statusBarState;
        private System.Drawing.SolidBrush _brushStatusInfoText;
        private System.Drawing.SolidBrush _brushExeModeText;
        private System.Drawing.SolidBrush _brushErrorText;
        private System.Drawing.SolidBrush _brushCtrlStateText;
        private System.Drawing.SolidBrush _brushNonMotExeText;
        private System.Drawing.Font _font;

        //Rapid Data Breakpoint Member Variables
        private string _systemName;
        private string _controllerName;
        private string _controllerIP;
        /// <summary>
        /// Width budget in pixels for each text column. It is half of the nominal 450-pixel text
        /// width set in the constructor, which gives 225, and UpdateControllerIdentity also fits
        /// the identity to it.
        /// </summary>
        private int _statusTextWidth;

        /// <summary>
        /// Stores the mech unit status
        /// </summary>
        private MechanicalUnitStatus[] _mechUnitsStatus;

        //Robot and Arrow Positions
        private int _robImageX;
        private int _robImageY;
        /// <summary>
        /// _robDeltaX is the horizontal step between neighbouring unit icons. The jog rectangle
        /// fields place a 15-pixel square frame one pixel left of and one pixel above each icon.
        /// </summary>
        private int _robDeltaX;
        private int _robJogRectX;
        private int _robJogRectY;
        private int _robJogRectSize;

        /// <summary>
        /// Pens for the plain jog frame, the double frame around the active unit, and the X that
        /// crosses out an inactive unit.
        /// </summary>
        private System.Drawing.Pen _robJogPen;
        private System.Drawing.Pen _robActivePen;
        private System.Drawing.Pen _robInactivePen;

        private System.Drawing.Image _robotActive;
        private System.Drawing.Image _robotInactive;
        private System.Drawing.Image _extMultiAxisActive;
        private System.Drawing.Image _extMultiAxisInactive;
        private System.Drawing.Image _extSingleAxisActive;
        private System.Drawing.Image _extSingleAxisInactive;
        
        /// <summary>
        /// Colour key applied to every image draw so that magenta pixels are left transparent.
        /// </summary>
        private ImageAttributes _imageAttribute;
        /// <summary>
        /// Background images for the normal and pressed states, supplied by InitImages. OnPaint
        /// stretches one of them over the client area on every paint.
        /// </summary>
        private System.Drawing.Image _imNormal;
        private System.Drawing.Image _imPressed;

        /// <summary>
        /// Owning status bar. Its internal state and its event bar control are read when the event
        /// log form is created and positioned.
        /// </summary>
        private TpsCtrlStatusBar _parent;
        /// <summary>
        /// Flags that replace the unit icons with a red text indicator in the StatusInfo layout.
        /// The non-motion-execution text wins when both flags are set.
        /// </summary>
        private bool _nonMotExeActivated;
        private bool _joystickDisabled;
        private string _nonMotExe;
        private string _joystickMsg; //joystickMsg

        /// <summary>
        /// operating mode type
        /// </summary>
        private OperatingModeType _opMode;

        #region Public Properties

        /// <summary>
        /// Set or return the state pressed.
        /// </summary>
        public bool Pressed
        {
            get
            {
                return base.Pressed;
            }
            set
            {
                try
                {
                    // Rather than assigning a value, this passes a synthetic left-button
                    // mouse-down at (1,1) to the base handler when the requested value differs
                    // from the current one. Asking for the current value does nothing.
                    if (base.Pressed != value)
                    {
                        base.OnMouseDown(new MouseEventArgs(MouseButtons.Left,1,1,1,0));
                    }
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "set_Pressed", exception);
                }
            }
        }

        /// <summary>
        /// Speed text appended after the execution mode on the second StatusInfo row. This setter,
        /// like the other plain setters here, only stores the value; a repaint must be requested
        /// elsewhere for the change to show.
        /// </summary>
        public string Speed
        {
            get
            {
                return _strSpeed;
            }
            set
            {
                _strSpeed = value;
            }
        }

        /// <summary>
        /// Stored only. The new layout appears at the next paint.
        /// </summary>
        public StatusBarStates StatusBarState
        {
            get
            {
                return _statusBarState;
            }
            set
            {
                _statusBarState = value;
            }
        }
   
        /// <summary>
        /// Only Hand and Exclamation make the Message layout draw anything beyond the background.
        /// </summary>
        public MessageBoxIcon MessageIcon
        {
            get
            {
                return _messageIcon;
            }
            set
            {
                _messageIcon = value;
            }
        }
        
        /// <summary>
        /// Operating mode text shown on the first StatusInfo row. In the compact layout, two
        /// specific mode-change strings are compared against it to choose a shorter drawn text.
        /// </summary>
        public string OperationalMode
        {
            get
            {
                return _strOperatingMode;
            }
            set
            {
                _strOperatingMode = value;
            }
        }
        /// <summary>
        /// set mode
        /// </summary>
        public OperatingModeType OperatingMode
        {
            // Write-only. Auto and Other suppress jog frames, and the service and commissioning
            // layouts choose their heading from this value.
            set
            {
                _opMode = value;
            }
        }

        /// <summary>
        /// Controller state text. It is compared against the emergency resource strings to choose
        /// the compact layout, the red colouring, and whether the indicator text shows.
        /// </summary>
        public string ControllerState
        {
            get
            {
                return _strControllerState;
            }
            set
            {
                _strControllerState = value;
            }
        }

        /// <summary>
        /// Execution mode text. StatusInfo joins it with the speed; the other layouts draw it
        /// alone.
        /// </summary>
        public string ExecutionMode
        {
            get
            {
                return _strExecutionMode;
            }
            set
            {
                _strExecutionMode = value;
            }
        }

        /// <summary>
        /// Text drawn next to the icon in the Message layout.
        /// </summary>
        public string MessageText
        {
            get
            {
                return _strMessageText;
            }
            set
            {
                _strMessageText = value;
            }
        }

        public string AlertMessageText
        {
            get
            {
                return _strAlertmsg;
            }
            set
            {
                _strAlertmsg = value;
            }
        }

        #endregion

        #region Rapid Data Breakpoint public properties

        /// <summary>
        /// Set the controller's system name
        /// </summary>
        public string SystemName
        {
            set
            {
                try
                {
                    // Only a changed value rebuilds the identity and repaints, so setting the same
                    // name again does no work.
                    if (_systemName != value)
                    {
                        _systemName = value;
                        UpdateControllerIdentity();

                        // Request a repaint of the client region
                        base.Invalidate();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "SystemName", e);
                }
            }
        }

        /// <summary>
        /// Set the controller's name (if exists) 
        /// </summary>
        public string ControllerName
        {
            set
            {
                try
                {
                    // A non-empty controller name takes precedence over the IP in the identity
                    // text.
                    if (_controllerName != value)
                    {
                        _controllerName = value;
                        UpdateControllerIdentity();

                        // Request a repaint of the client region
                        base.Invalidate();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "ControllerName", e);
                }
            }
        }

        /// <summary>
        /// Set the controller's IP address (if exists)
        /// </summary>
        public string ControllerIP
        {
            set
            {
                try
                {
                    // The IP appears in the identity only while the controller name is empty.
                    if (_controllerIP != value)
                    {
                        _controllerIP = value;
                        UpdateControllerIdentity();

                        // Request a repaint of the client region
                        base.Invalidate();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "ControllerIP", e);
                }
            }
        }

        /// <summary>
        /// Set the flag to turn on/off the NonMotExe indicator
        /// </summary>
        public bool NonMotionExeActive
        {
            // Read at the next paint; setting it does not repaint.
            set
            {
                _nonMotExeActivated = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag to turn on the off the Joystick Indicator.
        /// </summary>
        /// <value>
        /// if true indicates joystick Disabled, else false.
        /// </value>
        public bool JoystickDisabled
        {
            get
            {
                return this._joystickDisabled;
            }
            set
            {
                this._joystickDisabled = value;
            }
        }

        #endregion

        #region Construction and Destruction

        public StatusBarPictureBox(TpsCtrlStatusBar parent)
        {
            try
            {
                _tpsRM = new TpsResourceManager();

                _font = TpsFont.Font8b;
                _brushStatusInfoText = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
                _brushExeModeText = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
                _brushErrorText = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                _brushCtrlStateText = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
                _brushNonMotExeText = new System.Drawing.SolidBrush(System.Drawing.Color.Red); 
                
                _robJogPen = new System.Drawing.Pen(System.Drawing.Color.Black);
                _robActivePen = new System.Drawing.Pen(TpsControl.DRAVEVIO_BG_Head_B);
                _robInactivePen = new System.Drawing.Pen(System.Drawing.Color.Black);

                // The six unit images loaded here, together with the brushes, pens and colour-key
                // attribute created in the constructor, are released in Dispose.
                _robotActive = _tpsRM.GetImage("tpu-RobotActive.png");
                _robotInactive = _tpsRM.GetImage("tpu-RobotInactive.png");
                _extMultiAxisActive = _tpsRM.GetImage("tpu-ExtMultiAxisActive.png");
                _extMultiAxisInactive = _tpsRM.GetImage("tpu-ExtMultiAxisInactive.png");
                _extSingleAxisActive = _tpsRM.GetImage("tpu-ExtSingleAxisActive.png");
                _extSingleAxisInactive = _tpsRM.GetImage("tpu-ExtSingleAxisInactive.png");
                _nonMotExe = _tpsRM.GetString("STBPBX_TXT_NONMOTEXE");
                _joystickMsg = _tpsRM.GetString("STBPBX_TXT_JOYDISABLED");
                
                // Display strings start empty, so painting and identity building see empty text
                // rather than null. The alert text is the one display string left unset.
                _controllerIP = String.Empty;
                _controllerName = String.Empty;
                _strControllerState = String.Empty;
                _strExecutionMode = String.Empty;
                _strMessageText = String.Empty;
                _strOperatingMode = String.Empty;
                _strRCIdentity = String.Empty;
                _strSpeed = String.Empty;
                _systemName = String.Empty;

                // A null array is painted as an empty unit list.
                _mechUnitsStatus = null;

                #region Robot and Arrow Positions and Dimensions
                // With a nominal text width of 450 pixels, each text column gets 225. The
                // rightmost unit icon sits at x = 425 and the icons step 17 pixels to the left, so
                // the third icon from the right is at 425 - 2*17 = 391.
                int textWidth = 450;
                _statusTextWidth = textWidth / 2;
                _robImageX = textWidth - 25;
                _robImageY = 7;
                _robDeltaX = 17;
                _robJogRectX = _robImageX - 1;
                _robJogRectY = 6;
                _robJogRectSize = 15;
                #endregion Robot and Arrow Positions

                _imageAttribute = new ImageAttributes();
                // A colour-key range from magenta to magenta makes exactly that colour transparent
                // in every image drawn with this attribute.
                _imageAttribute.SetColorKey(System.Drawing.Color.Magenta, System.Drawing.Color.Magenta);

                _parent = parent;
                _nonMotExeActivated = false;
                // Other, like Auto, suppresses jog frames until a real mode is set.
                _opMode = OperatingModeType.Other;

                base.Name = "StatusBar";

            }
            catch (GeneralException exc)
            {
                // GeneralException goes to ReThrowException and any other exception goes to
                // GenerateException. Several other members follow the same pattern.
                ExceptionHelp.ReThrowException(this, "StatusBarPictureBox", exc);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "StatusBarPictureBox", e);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Generate the string used to display the full controller information
        /// System (ControllerName/IP)
        /// 
        /// The ideal format is "System Name (ControllerName/IP)"
        /// 
        /// Due to the limited space, the system name and the controller name or IP
        /// may be shortened and ended with "..".
        /// </summary>
        private void UpdateControllerIdentity()
        {
            // An empty system name gives an empty identity. A system name too wide on its own is
            // trimmed and ends in '..' with no id. Otherwise the result is 'System (id)',
            // shortening the system name first, down to 14 characters, and then the id.
            try
            {
                string sys = string.Empty;
                string idPart = string.Empty;
                string ip = string.Empty;

                string idFormatString = string.Empty;
                string ellipsis = "..";

                if (_systemName != string.Empty)
                {
                    // Text is measured with this control's Graphics and the status font. The
                    // budget is 225 minus two ellipsis widths minus 15; for example, it is 198 if
                    // '..' measures 6 pixels.
                    using (Graphics g = CreateGraphics())
                    {
                        // Calculation of free space for added identification
                        int freeSpace = _statusTextWidth - 2 * (int)g.MeasureString(ellipsis, _font).Width - 15;

                        // See if it is necessary to remove characters from the system name, even alone may be too long to fit
                        if (g.MeasureString(_systemName, _font).Width > freeSpace)
                        {
                            // One character is dropped before measuring again, then more are
                            // dropped until the text fits the budget. The ellipsis widths reserved
                            // in freeSpace leave room for the '..' added afterwards.
                            idFormatString = _systemName.Substring(0, _systemName.Length - 1);

                            while (g.MeasureString(idFormatString, _font).Width > freeSpace)
                            {
                                idFormatString = idFormatString.Substring(0, idFormatString.Length - 1);
                            }

                            idFormatString += ellipsis;
                        }
                        else
                        {
                            if (_controllerName != string.Empty)
                            {
                                ip = _controllerName;
                            }
                            else
                            {
                                ip = _controllerIP;
                            }

                            idPart = " (" + ip + ")";

                            idFormatString = _systemName + idPart;

                            // See if SYSTEM(...IP) or SYSTEM A (SYSTEM B...) must be used
                            if (g.MeasureString(idFormatString, _font).Width > freeSpace)
                            {
                                // While the text is too wide, a system name longer than 14
                                // characters loses one character per pass and is shown as 'sys..
                                // (id)'.
                                sys = _systemName;
                                idFormatString = sys + idPart;

                                while (g.MeasureString(idFormatString, _font).Width > freeSpace)
                                {
                                    if (sys.Length > 14) // Avoid removing spaces in SYSTEM A... B
                                    {
                                        sys = sys.Substring(0, sys.Length - 1);
                                        idFormatString = sys + ellipsis + idPart; // "SYSTEM.. (IP)"
                                    }
                                    else
                                    {
                                        // Once the name is 14 characters or fewer it is no longer
                                        // shortened, only marked with '..'. For example, 'CELL_A'
                                        // becomes 'CELL_A.. (id)' even though nothing was removed
                                        // from it.
                                        sys += ellipsis;
                                        // From here on, idPart holds the bare id without its
                                        // parentheses, and they are added back when the string is
                                        // built.
                                        idPart = ip;
                                        idFormatString = sys + " (" + idPart + ")"; // "SYSTEM.. (IP)"

                                        // See if SYSTEM A(...IP) or SYSTEM A (B / IP...) must be used
                                        SizeF sizef = g.MeasureString(idFormatString, _font);
                                        if (sizef.Width > freeSpace)
                                        {
                                            while (g.MeasureString(idFormatString, _font).Width > freeSpace)
                                            {
                                                // There is no more space to show the system name and id, what is more important?
                                                idPart = idPart.Substring(0, idPart.Length - 1);
                                                idFormatString = sys + " (" + idPart + ")"; // "SYSTEM.. (ID...)"
                                            }
                                            //  "SYSTEM.. (ID..)"
                                            idFormatString = sys + " (" + idPart.Substring(0, idPart.Length - 2) + ellipsis + ")";
                                        }
                                        // The outer loop ends after this branch whether or not the
                                        // id had to be cut.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // The field is updated only on success; an exception leaves the previous identity
                // in place.
                _strRCIdentity = idFormatString;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "UpdateControllerIdentity", e);
            }
        }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Rectangle rect;

                System.Drawing.Image image;

                // This instance's lock is held for the whole drawing pass.
                lock (this)
                {
                    // The pressed or normal background from InitImages is stretched over the whole
                    // client area, so InitImages must have run before the first paint.
                    image = (base.Pressed == true) ? _imPressed : _imNormal;
                    e.Graphics.DrawImage(
                    image,
                    base.ClientRectangle,
                    0, 0,
                    image.Width, image.Height,
                    GraphicsUnit.Pixel,
                    _imageAttribute);

                    // A missing unit array is replaced with an empty one, so the StatusInfo layout
                    // can count and iterate it without a check.
                    MechanicalUnitStatus[] mechUnitsStatus = null;
                    if (_mechUnitsStatus != null)
                    {
                        mechUnitsStatus = _mechUnitsStatus;
                    }
                    else
                    {
                        mechUnitsStatus = new MechanicalUnitStatus[0];
                    }

                    // While the bar is pressed, every element is drawn shifted 2 pixels right and
                    // 2 pixels down.
                    int delta = 0;
                    if (base.Pressed)
                        delta = 2;

                    string text = "";

                    System.Drawing.Rectangle newRect;
                    //Set up the status text
                    switch (_statusBarState)
                    {
                        //Show Status Info
                        case StatusBarStates.StatusInfo:
                            // The StatusInfo layout draws the mode text and identity in the left
                            // column, and the controller state plus execution mode with speed
                            // starting at x = 210 by default. Unit icons or an indicator text go
                            // at the right.
                            bool isSmall = false;
                            string opModeText = _strOperatingMode;

                            int textSpace = _statusTextWidth - 15;
                            // No more than 12 unit icons are counted and drawn. Icon x positions
                            // start from this capped count.
                            int mechUnitsSize = Math.Min(mechUnitsStatus.Length, 12);

                            // The layout compacts when there are more than 6 units or the state is
                            // an emergency state, and the state column then moves to x = 142.
                            // isSmall, which draws the state in red, is set when the compaction
                            // comes from the state alone. For example, 8 units in a normal state
                            // keep black text at 142, while 3 units in an emergency state give red
                            // text at 142.
                            if (mechUnitsSize > 6 ||
                                _strControllerState == this._tpsRM.GetString("COMMON_TXT_STATEEMRESET") ||
                                _strControllerState == this._tpsRM.GetString("COMMON_TXT_STATEEM"))
                            {
                                textSpace = 142;

                                if (mechUnitsSize <= 6)
                                {
                                    isSmall = true;
                                }

                                if (_strOperatingMode == this._tpsRM.GetString("COMMON_TXT_OPMODEAUTOCHANGE") ||
                                    _strOperatingMode == this._tpsRM.GetString("COMMON_TXT_OPMODEMANFULLCHANGE"))
                                {
                                    // Only the drawn copy is shortened; the stored mode text stays.
                                    opModeText = this._tpsRM.GetString("COMMON_TXT_OPMODECHANGESHORT");
                                }

                                // With more than 4 units in an emergency state, the icons are
                                // dropped and the state turns red. For example, 8 units in an
                                // emergency state end with a size of 0, no icons and red state
                                // text.
                                if (mechUnitsSize > 4)
                                {
                                    if (_strControllerState == this._tpsRM.GetString("COMMON_TXT_STATEEMRESET") ||
                                        _strControllerState == this._tpsRM.GetString("COMMON_TXT_STATEEM"))
                                    {
                                        mechUnitsSize = 0;
                                        isSmall = true;
                                    }
                                }
                            }

                            // Only the rectangle's position is used: DrawString with an x and y
                            // draws the text unclipped from that point.
                            rect = new System.Drawing.Rectangle(8, 5, textSpace, 20);
                            rect.Offset(delta, delta);
                            e.Graphics.DrawString(opModeText, _font, _brushStatusInfoText, rect.X, rect.Y);

                            rect = new System.Drawing.Rectangle(8, 24, _statusTextWidth, 20);
                            rect.Offset(delta, delta);
                            e.Graphics.DrawString(_strRCIdentity, _font, _brushStatusInfoText, rect.X, rect.Y);

                            if (!isSmall)
                            {
                                rect = new System.Drawing.Rectangle(textSpace, 5, this._statusTextWidth, 20);
                                rect.Offset(delta, delta);
                                e.Graphics.DrawString(_strControllerState, _font, _brushCtrlStateText, rect.X, rect.Y);
                            }
                            else
                            {
                                rect = new System.Drawing.Rectangle(textSpace, 5, this._statusTextWidth, 20);
                                rect.Offset(delta, delta);
                                e.Graphics.DrawString(_strControllerState, _font, _brushErrorText, rect.X, rect.Y);
                            }

                            // The right-hand text on the second row starts at 210, the default
                            // state column, whether or not the layout was compacted.
                            rect = new System.Drawing.Rectangle(_statusTextWidth - 15, 24, _statusTextWidth, 20);
                            rect.Offset(delta, delta);

                            string exeSpeedString = string.Format("{0} {1}",
                                _strExecutionMode,
                                _strSpeed);

                            e.Graphics.DrawString(exeSpeedString, _font, _brushExeModeText, rect.X, rect.Y);

                            // Either flag shows a text indicator at x = 322 instead of the unit
                            // icons. In the emergency-reset state, neither the indicator nor the
                            // icons appear.
                            if (_nonMotExeActivated || this.JoystickDisabled)
                            {
                                if (_strControllerState != this._tpsRM.GetString("COMMON_TXT_STATEEMRESET"))
                                {
                                    rect = new System.Drawing.Rectangle(322, 5, 125, 20);
                                    rect.Offset(delta, delta);

                                    // The non-motion-execution text takes precedence; the joystick
                                    // text is drawn only when that flag is off.
                                    string showMessageString = _nonMotExe;
                                    Brush brushColor = _brushNonMotExeText;
                                    if (_nonMotExeActivated )
                                    {
                                        showMessageString = _nonMotExe;
                                        brushColor = _brushNonMotExeText;
                                    }
                                    else if (this.JoystickDisabled )
                                    {
                                        showMessageString = this._joystickMsg;
                                        brushColor = _brushErrorText;
                                    }
                         
                                    e.Graphics.DrawString(showMessageString, _font, brushColor , rect.X, rect.Y);
                                }
                            }
                            else
                            {
                                // Show Robot Images and stuff...
                                if (mechUnitsSize > 0)
                                {
                                    // xPos counts the remaining slots, so the first unit is drawn
                                    // leftmost at 425 - (n-1)*17; with 3 units the icons land at
                                    // 391, 408 and 425. Units beyond the cap of 12 are never drawn
                                    // because the loop stops once xPos drops below 0.
                                    int xPos = mechUnitsSize - 1;

                                    foreach (MechanicalUnitStatus unitStatus in mechUnitsStatus)
                                    {
                                        // The last slot has been drawn.
                                        if (xPos < 0)
                                            break;
                                        System.Drawing.Image im = _robotActive;

                                        // The rectangle takes the active robot image's size, so
                                        // every unit image is drawn at that size.
                                        rect = new System.Drawing.Rectangle(
                                            _robImageX - xPos * _robDeltaX + delta,
                                            _robImageY + delta,
                                            im.Width,
                                            im.Height);

                                        // The image depends on both the unit type and whether the
                                        // unit is activated.
                                        if (unitStatus.MechanicalUnitType == MechanicalUnitType.Robot)
                                        {
                                            if (unitStatus.MechUnitActivated)
                                            {
                                                im = _robotActive;
                                            }
                                            else
                                            {
                                                im = _robotInactive;
                                            }
                                        }
                                        else if (unitStatus.MechanicalUnitType == MechanicalUnitType.ExternalMulti)
                                        {
                                            if (unitStatus.MechUnitActivated)
                                            {
                                                im = _extMultiAxisActive;
                                            }
                                            else
                                            {
                                                im = _extMultiAxisInactive;
                                            }
                                        }
                                        else if (unitStatus.MechanicalUnitType == MechanicalUnitType.ExternalSingle)
                                        {
                                            if (unitStatus.MechUnitActivated)
                                            {
                                                im = _extSingleAxisActive;
                                            }
                                            else
                                            {
                                                im = _extSingleAxisInactive;
                                            }
                                        }
                                        else
                                        {
                                            // Any other unit type uses the multi-axis images.
                                            if (unitStatus.MechUnitActivated)
                                            {
                                                im = _extMultiAxisActive;
                                            }
                                            else
                                            {
                                                im = _extMultiAxisInactive;
                                            }
                                        }

                                        e.Graphics.DrawImage(
                                            im,
                                            rect,
                                            0, 0,
                                            im.Width, im.Height,
                                            GraphicsUnit.Pixel,
                                            _imageAttribute);
                                        
                                        // Shows an 'X' when the mech unit is not active.
                                        if (unitStatus.MechUnitActivated == false)
                                        {
                                            // An inactive unit is crossed out by the two diagonals
                                            // of its 15-pixel jog square.
                                            e.Graphics.DrawLine(_robInactivePen, _robJogRectX - xPos * _robDeltaX + delta, _robJogRectY + delta, _robJogRectX - xPos * _robDeltaX + _robJogRectSize + delta, _robJogRectY + _robJogRectSize + delta);
                                            e.Graphics.DrawLine(_robInactivePen, _robJogRectX - xPos * _robDeltaX + delta, _robJogRectY + _robJogRectSize + delta, _robJogRectX - xPos * _robDeltaX + _robJogRectSize + delta, _robJogRectY + delta);
                                        }

                                        // Jog frames appear only when the mode is neither Auto nor
                                        // Other. A jogging unit gets a black frame, or a double
                                        // frame in the active pen when it is also the active unit.
                                        if (_opMode != OperatingModeType.Auto && _opMode != OperatingModeType.Other)
                                        {
                                            if (unitStatus.MechUnitJogging == true)
                                            {
                                                if (unitStatus.IsActiveMechUnit == true)
                                                {
                                                    e.Graphics.DrawRectangle(_robActivePen, _robJogRectX - xPos * _robDeltaX + delta, _robJogRectY + delta, _robJogRectSize, _robJogRectSize);
                                                    e.Graphics.DrawRectangle(_robActivePen, _robJogRectX - xPos * _robDeltaX + delta + 1, _robJogRectY + delta + 1, _robJogRectSize - 2, _robJogRectSize - 2);
                                                }
                                                else
                                                {
                                                    e.Graphics.DrawRectangle(_robJogPen, _robJogRectX - xPos * _robDeltaX + delta, _robJogRectY + delta, _robJogRectSize, _robJogRectSize);
                                                }
                                            }
                                        }

                                        xPos--;
                                    }
                                }
                            }
                            break;

                        //Show Status Message
                        case StatusBarStates.Message:
                            // In the Message layout, Hand draws the COMMON_TXT_NOTACKERROR string
                            // in red with the error icon and message below it. Exclamation draws
                            // the warning icon and message on the top row, with state and
                            // execution mode at x = 250. Any other icon draws nothing more.
                            switch (this._messageIcon)
                            {
                                case MessageBoxIcon.Hand:
                                    // Icons are fetched from the resource manager on every paint
                                    // rather than kept in fields.
                                    image = _tpsRM.GetImage("tpu-error16.png");
                                    break;
                                case MessageBoxIcon.Exclamation:
                                    image = _tpsRM.GetImage("tpu-waringSign16.png");
                                    break;
                                default:
                                    image = null;
                                    break;
                            }

                            if (image != null)
                            {
                                if (this._messageIcon == MessageBoxIcon.Hand)
                                {
                                    rect = new System.Drawing.Rectangle(8, 4, 250, 20);
                                    rect.Offset(delta, delta);
                                    e.Graphics.DrawString(_tpsRM.GetString("COMMON_TXT_NOTACKERROR"), _font, 
                                        _brushErrorText, rect.X, rect.Y);

                                    if (image != null)
                                    {
                                        rect = new System.Drawing.Rectangle(8, 22, 16, 16);
                                        rect.Offset(delta, delta);
                                        e.Graphics.DrawImage(image, rect, 0, 0, image.Width, image.Height,
                                            GraphicsUnit.Pixel, _imageAttribute);
                                    }

                                    rect = new System.Drawing.Rectangle(28 , 22, 250, 20);
                                    rect.Offset(delta, delta);
                                    e.Graphics.DrawString(_strMessageText, _font, _brushStatusInfoText, rect.X, rect.Y);
                                }
                                else
                                {
                                    if (image != null)
                                    {
                                        rect = new System.Drawing.Rectangle(8, 4, 16, 16);
                                        rect.Offset(delta, delta);
                                        e.Graphics.DrawImage(image, rect, 0, 0, image.Width, image.Height,
                                            GraphicsUnit.Pixel, _imageAttribute);
                                    }

                                    rect = new System.Drawing.Rectangle(28, 4, 250, 20);
                                    rect.Offset(delta, delta);
                                    e.Graphics.DrawString(_strMessageText, _font, _brushStatusInfoText, rect.X, rect.Y);

                                    rect = new System.Drawing.Rectangle(250, 4, 249, 20);
                                    rect.Offset(delta, delta);
                                    e.Graphics.DrawString(_strControllerState, _font, _brushCtrlStateText, rect.X, rect.Y);

                                    rect = new System.Drawing.Rectangle(250, 22, 249, 20);
                                    rect.Offset(delta, delta);
                                    e.Graphics.DrawString(_strExecutionMode, _font, _brushExeModeText, rect.X, rect.Y);
                                 }
                            }
                            break;

                        // Show RemoteAccessInfo

                        case StatusBarStates.RemoteAccessInfo:
                            
                            // The remote-access layout draws the warning icon at its natural size,
                            // the COMMON_TXT_REMOTEACCESS heading in TpsFont.Font10b, and the
                            // alert below it. State and execution mode go in a right column at x =
                            // 325.
                            image = _tpsRM.GetImage("tpu-waringSign16.png");

                            rect = new System.Drawing.Rectangle(8, 4, 16, 16);
                            rect.Offset(delta, delta);
                            newRect = new Rectangle(
                                rect.X,
                                rect.Y,
                                image.Width,
                                image.Height);
                            e.Graphics.DrawImage(image, newRect, 0, 0, image.Width, image.Height,
                                GraphicsUnit.Pixel, _imageAttribute);

                            rect = new System.Drawing.Rectangle(30, 5, 285, 20);
                            rect.Offset(delta, delta);

                            e.Graphics.DrawString(_tpsRM.GetString("COMMON_TXT_REMOTEACCESS"), TpsFont.Font10b, _brushStatusInfoText, rect.X, rect.Y);
                            
                            int stringLenght = 46;

                            // Alerts longer than 46 characters are cut to 45 characters plus '..',
                            // so a 50-character alert becomes 47 characters. The field itself is
                            // overwritten, so AlertMessageText returns the shortened text
                            // afterwards.
                            if (_strAlertmsg.Length > stringLenght)
                            {
                                _strAlertmsg = _strAlertmsg.Substring(0, 45) + "..";
                            }
                            rect = new System.Drawing.Rectangle(10, 24, 285, 20);
                            rect.Offset(delta, delta);
                            
                            e.Graphics.DrawString(_strAlertmsg, _font, _brushStatusInfoText, rect.X, rect.Y);

                            rect = new System.Drawing.Rectangle(325, 5, 200, 20);
                            rect.Offset(delta, delta);
                            e.Graphics.DrawString(_strControllerState, _font, _brushCtrlStateText, rect.X, rect.Y);

                            rect = new System.Drawing.Rectangle(325, 24, 200, 20);
                            rect.Offset(delta, delta);
                            e.Graphics.DrawString(_strExecutionMode, _font, _brushExeModeText, rect.X, rect.Y);
                          
                            break;

                        // to show that service mode is activatetd, the three modes :automonousm, manual and manual full.

                        case StatusBarStates.ServiceModeInfo:

                            image = _tpsRM.GetImage("tpu-waringSign16.png");

                            rect = new System.Drawing.Rectangle(8, 4, 16, 16);
                            rect.Offset(delta, delta);
                            newRect = new Rectangle(
                                rect.X,
                                rect.Y,
                                image.Width,
                                image.Height);
                            e.Graphics.DrawImage(image, newRect, 0, 0, image.Width, image.Height,
                                GraphicsUnit.Pixel, _imageAttribute);

                            rect = new System.Drawing.Rectangle(30, 5, 285, 20);
                            rect.Offset(delta, delta);

                            // The heading follows the operating mode; with Other the text stays
                            // empty and no heading is drawn.
                            if (_opMode == OperatingModeType.Auto)
                            {
                                text = _tpsRM.GetString("COMMON_TXT_SERVICEMODE_IN_AUTO");
                            }
                            else if (_opMode == OperatingModeType.ManualFullSpeed)
                            {
                                text = _tpsRM.GetString("COMMON_TXT_SERVICEMODE_IN_MANUALFS");
                            }
                            else if (_opMode == OperatingModeType.Manual)
                            {
                                text = _tpsRM.GetString("COMMON_TXT_SERVICEMODE_IN_MANUAL");
                            }

                            e.Graphics.DrawString(text, TpsFont.Font10b, _brushStatusInfoText, rect.X, rect.Y);

                            rect = new System.Drawing.Rectangle(325, 5, 200, 20);
                            rect.Offset(delta, delta);
                            e.Graphics.DrawString(_strControllerState, _font, _brushCtrlStateText, rect.X, rect.Y);

                            rect = new System.Drawing.Rectangle(325, 24, 200, 20);
                            rect.Offset(delta, delta);
                            e.Graphics.DrawString(_strExecutionMode, _font, _brushExeModeText, rect.X, rect.Y);

                            break;

                        case StatusBarStates.CommissioningModeInfo:

                            image = _tpsRM.GetImage("tpu-waringSign16.png");

                            rect = new System.Drawing.Rectangle(8, 4, 16, 16);
                            rect.Offset(delta, delta);
                            newRect = new Rectangle(
                                rect.X,
                                rect.Y,
                                image.Width,
                                image.Height);
                            e.Graphics.DrawImage(image, newRect, 0, 0, image.Width, image.Height,
                                GraphicsUnit.Pixel, _imageAttribute);

                            rect = new System.Drawing.Rectangle(30, 5, 285, 20);
                            rect.Offset(delta, delta);

                            // This uses the same mode-to-heading choice as the service layout,
                            // with the commissioning strings.
                            if (_opMode == OperatingModeType.Auto)
                            {
                                text = _tpsRM.GetString("COMMON_TXT_COMMISSIONINGMODE_IN_AUTO");
                            }
                            else if (_opMode == OperatingModeType.ManualFullSpeed)
                            {
                                text = _tpsRM.GetString("COMMON_TXT_COMMISSIONINGMODE_IN_MANUALFS");
                            }
                            else if (_opMode == OperatingModeType.Manual)
                            {
                                text = _tpsRM.GetString("COMMON_TXT_COMMISSIONINGMODE_IN_MANUAL");
                            }
                     
                            e.Graphics.DrawString(text, TpsFont.Font10b, _brushStatusInfoText, rect.X, rect.Y);

                            rect = new System.Drawing.Rectangle(325, 5, 200, 20);
                            rect.Offset(delta, delta);
                            e.Graphics.DrawString(_strControllerState, _font, _brushCtrlStateText, rect.X, rect.Y);

                            rect = new System.Drawing.Rectangle(325, 24, 200, 20);
                            rect.Offset(delta, delta);
                            e.Graphics.DrawString(_strExecutionMode, _font, _brushExeModeText, rect.X, rect.Y);

                            break;
                    }
                }

                // All drawing is finished before the base class handles the paint event.
                base.OnPaint(e);
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "OnPaint", exc);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "OnPaint", exception);
            }
        }

        protected override TafFormBase CreateForm()
        {
            StatusBarForm form = null;

            try
            {
                // Builds the event log form around the parent's event bar. If the StatusBarForm
                // constructor throws, null is returned.
                form = new StatusBarForm(this._parent);
                form.Name = "EventLog";
                form.Controls.Add(_parent._eventBarBase);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CreateForm", e);
            }

            return form;
        }

        protected override Point GetNewFormPos()
        {
            Point pos = Point.Empty;

            try
            {
                //See if the user just wants to go away
                if (_parent._currentState == TpsCtrlStatusBar.InternalStates.ErrorRequest)
                {
                    // In the parent's ErrorRequest state, the event bar is told to show its error
                    // before the form is positioned.
                    _parent._eventBarBase.ShowError();
                }

                // The form goes at the screen position of the top-level control's origin, moved
                // down by this bar's height; an origin of (0, 0) and a height of 40 give (0, 40).
                // Point.Empty is returned if this fails.
                pos = base.TopLevelControl.PointToScreen(new Point(0, 0));
                pos.Y += base.Height;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetNewFormPos", e);
            }

            return pos;
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Exceptions here go to HandleException rather than GenerateException.
                base.OnMouseDown(e);
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "OnMouseDown", exception);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The font and the face images given to InitImages are not disposed here.
                if (disposing)
                {
                    // Brushes and pens are set to null after disposal, so a later call skips them.
                    if (_brushStatusInfoText != null)
                    {
                        _brushStatusInfoText.Dispose();
                        _brushStatusInfoText = null;
                    }

                    if (_brushExeModeText != null)
                    {
                        _brushExeModeText.Dispose();
                        _brushExeModeText = null;
                    }

                    if (_brushErrorText != null)
                    {
                        _brushErrorText.Dispose();
                        _brushErrorText = null;
                    }

                    if (_brushCtrlStateText != null)
                    {
                        _brushCtrlStateText.Dispose();
                        _brushCtrlStateText = null;
                    }
                    if (_robJogPen != null)
                    {
                        _robJogPen.Dispose();
                        _robJogPen = null;
                    }
                    if (_robActivePen != null)
                    {
                        _robActivePen.Dispose();
                        _robActivePen = null;
                    }
                    if (_robInactivePen != null)
                    {
                        _robInactivePen.Dispose();
                        _robInactivePen = null;
                    }
                    if (_brushNonMotExeText != null)
                    {
                        _brushNonMotExeText.Dispose();
                        _brushNonMotExeText = null;
                    }
                    // The colour-key attribute and the six unit images loaded in the constructor
                    // are released here.
                    _imageAttribute.Dispose();
                    foreach (System.Drawing.Image im in new System.Drawing.Image[] { _robotActive, _robotInactive, _extMultiAxisActive, _extMultiAxisInactive, _extSingleAxisActive, _extSingleAxisInactive })
                        im.Dispose();
                }

                base.Dispose(disposing);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "Dispose", exception);
            }
        }

        #endregion

        #region Rapid Data Breakpoint public function

        /// <summary>
        /// Sets the mech unit status
        /// </summary>
        /// <param name="mechUnitsStatus">Mech units status</param>
        public void SetMechUnitsStatus(MechanicalUnitStatus[] mechUnitsStatus)
        {
            try
            {
                // Stores the caller's array reference without copying it or repainting. The next
                // paint reads it, and null is shown as no units.
                _mechUnitsStatus = mechUnitsStatus;
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "SetMechUnitsStatus", exc);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SetMechUnitsStatus", exception);
            }
        }


        /// <summary>
        /// Intialize Images
        /// </summary>
        public void InitImages(System.Drawing.Image normal, System.Drawing.Image pressed)
        {
            // Must be called before the first paint, because OnPaint draws whichever of these two
            // images matches the pressed state.
            _imNormal = normal;
            _imPressed = pressed;
        }

        #endregion
    }
}
