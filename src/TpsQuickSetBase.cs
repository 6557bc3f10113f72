using System;
using System.Drawing;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Base of the quick-set panels that slide in over a view. The bar info gives where the panel
	/// stands: it is right-aligned in a 640 pixel wide view.
	/// </summary>
	internal class TpsQuickSetBase : TpsControl
	{
		internal enum TpsQuickFormModes
		{
			Default
		}

		internal class TpsQuickBarInfo
		{
			public readonly int ArrowY;
			public readonly int Width;
			public readonly int Top;
			public readonly int Height;

			public TpsQuickBarInfo(int arrowY, int width, int top, int height)
			{
				ArrowY = arrowY;
				Width = width;
				Top = top;
				Height = height;
			}
		}

		protected readonly TpsQuickFormModes _mode;

		internal TpsQuickSetBase(TpsQuickFormModes mode, TpsQuickBarInfo barInfo)
		{
			_mode = mode;
			this.Bounds = new Rectangle(640 - barInfo.Width, barInfo.Top, barInfo.Width, barInfo.Height);
			this.BackColor = Color.WhiteSmoke;
		}
	}
}
