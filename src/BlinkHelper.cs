/*
 * Paints a TpsControl from a normal, a pressed and a blink image, and switches between the normal
 * and blink images every half second while blinking is on. Setting Blink, or pressing the mouse on
 * the control, calls EnableTimer. When blinking is on, EnableTimer starts the timer. When it is
 * off, EnableTimer stops the timer, clears the blink phase and invalidates the control. Each tick
 * flips the phase and repaints the control. The control's painting calls CreateImage, which picks
 * an image from the pressed flag and the phase and draws it with magenta as the transparent
 * colour. The images come from InitImages.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
  internal class BlinkHelper : IDisposable
  {
    #region Variables
    private bool _blink;
    private bool _blinked;
    private Image _imNormal;
    private Image _imPressed;
    private Image _imBlink;
    private Image _imInverted;
    private ImageAttributes _imageAttribute;
    private Timer _timer;
    private TpsControl _control;
    #endregion

    #region Constructor
    public BlinkHelper(TpsControl control)
    {
			try
			{
				_blink = false;
				_imageAttribute = new System.Drawing.Imaging.ImageAttributes();
				// The key range is the single colour magenta, so only exact magenta pixels are
				// drawn transparent.
				_imageAttribute.SetColorKey(Color.Magenta, Color.Magenta);

				_timer = new System.Windows.Forms.Timer();
				// Each tick flips the phase, so one full on/off cycle takes one second.
				_timer.Interval = 500;
				_timer.Tick += new EventHandler(Timer_Tick );

				_blink = false;
				_blinked = false;

				_imBlink = null;
				_imNormal = null;
				_imPressed = null;

				_control = control;
				// A press re-applies the timer state, so blinking restarts if the timer is off
				// while Blink is still true.
				_control.MouseDown += new MouseEventHandler(Control_MouseDown);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "BlinkHelper", ex);
			}
    }
    #endregion

    #region Properties
    public bool Blink
    {
      get
      {
				return _blink;
      }
      set
      {
				try
				{
					// Only a real change touches the timer, so setting the same value keeps the
					// current blink phase.
					if(value != _blink)
					{
						_blink = value;
						EnableTimer();
					}
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set_Blink", ex);
				}
      }
    }
    #endregion

    #region Timer
    private void Control_MouseDown(object sender, MouseEventArgs e)
    {
			try
			{
				EnableTimer();
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "Control_MouseDown", ex);
			}
    }

    private void EnableTimer()
    {
			try
			{
				if(_blink == true)
				{
					if(_timer.Enabled == false)
					{
						_timer.Enabled = true;
					}
				}
				else
				{
					// Clearing the phase and invalidating makes the control repaint with the
					// normal image rather than stay on the blink image.
					_timer.Enabled = false;
					_blinked = false;
					_control.Invalidate();
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "EnableTimer", ex);
			}
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
			try
			{
				_blinked = !_blinked;
				// Refresh repaints at once instead of queueing the repaint, so every toggle is
				// shown.
				_control.Refresh();
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "Timer_Tick", ex);
			}
    }
    #endregion

    #region Image generation
    public void InitImages(Image normal, Image pressed, Image blink)
    {
      _imNormal = normal;
      _imPressed = pressed;
      _imBlink = blink;
    }

    public void CreateImage(PaintEventArgs e, bool pressed)
    {
			try
			{
				Image im;
				Rectangle imSize = new Rectangle(0, 0, 
					_control.Width, _control.Height);

				if(pressed == true)
				{
					if(_imPressed == null)
					{
						// With no pressed image given, an inverted copy of the normal image is
						// made once and kept. _imInverted records it so that Dispose frees only
						// this generated image.
						_imPressed = _imInverted = TpsControl.InvertImage(_imNormal);
					}
					im = _imPressed;
				}
				else if(_blinked == true)
				{
					im = _imBlink;
				}
				else
				{
					im = _imNormal;
				}

				// The whole source image is stretched to the control's current width and height.
				e.Graphics.DrawImage(im, imSize, 0, 0, im.Width, im.Height, GraphicsUnit.Pixel, _imageAttribute);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CreateImage", ex);
			}
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      // The timer, the image attributes and the inverted image the helper made itself are
      // released, and the MouseDown handler is detached; the given images are left to their owner.
      if(_timer != null)
      {
        _timer.Dispose();
        _timer = null;
      }    
      _imageAttribute.Dispose();
      if(_imInverted != null)
        _imInverted.Dispose();
      _control.MouseDown -= new MouseEventHandler(Control_MouseDown);
    }

    #endregion
  }
}
