/*
 * Builds a 250-pixel-wide quick-set panel with three stacked buttons for automatic, manual reduced
 * speed and manual full speed. Each button stores its mode, and a click asks the controller for
 * that mode. Any exception from the request goes to ExceptionHelp.HandleException instead of
 * leaving the handler.
 */
using System;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// On-screen operating-mode switch for systems with a keyless mode selector: one button per
	/// mode the operator may pick, each asking the controller for that mode.
	/// </summary>
	internal class TpsKeyLessModeSwitchForm : TpsQuickSetBase
	{
		private Controller _dclController;

		internal TpsKeyLessModeSwitchForm(Controller dclController, TpsQuickFormModes mode, TpsQuickBarInfo barInfo)
			: base(mode, barInfo, 250)
		{
			_dclController = dclController;
			Name = "KeyLessModeSwitch";
			TpsResourceManager tpsRM = new TpsResourceManager();
			AddModeButton(tpsRM.GetString("COMMON_TXT_OPMODEAUTO"), Controller.OperatingModeType.Automatic, 0);
			AddModeButton(tpsRM.GetString("COMMON_TXT_OPMODEMAN"), Controller.OperatingModeType.ManualReduced, 1);
			AddModeButton(tpsRM.GetString("COMMON_TXT_OPMODEMANFULL"), Controller.OperatingModeType.ManualFullSpeed, 2);
		}

		private void AddModeButton(string text, Controller.OperatingModeType opMode, int row)
		{
			System.Windows.Forms.Button button = new System.Windows.Forms.Button();
			button.Text = text;
			button.Font = TpsFont.Font12;
			// Rows are 80 pixels apart and each button is 60 pixels tall, so row 2 spans y 200 to
			// 260. The width uses the base constructor's Width (250), leaving a 20-pixel margin on
			// each side.
			button.Bounds = new Rectangle(20, 40 + row * 80, Width - 40, 60);
			// One click handler serves all buttons and casts Tag back, so Tag must hold an
			// OperatingModeType.
			button.Tag = opMode;
			button.Click += new EventHandler(OnModeClick);
			Controls.Add(button);
		}

		private void OnModeClick(object sender, EventArgs e)
		{
			try
			{
				_dclController.SetOperationMode((Controller.OperatingModeType)((System.Windows.Forms.Control)sender).Tag);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnModeClick", ex);
			}
		}
	}
}
