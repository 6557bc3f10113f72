using System;
using System.Drawing;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Base of the quick-set panels that slide in over a view. The bar info gives where the panel
	/// stands: it hangs at the left of the quick-set bar, whose left edge is BarLeft, so what lies
	/// further left in the view stays free to use.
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
			public readonly int BarLeft;
			public readonly int Top;
			public readonly int Height;

			public TpsQuickBarInfo(int arrowY, int barLeft, int top, int height)
			{
				ArrowY = arrowY;
				BarLeft = barLeft;
				Top = top;
				Height = height;
			}
		}

		protected readonly TpsQuickFormModes _mode;

		internal TpsQuickSetBase(TpsQuickFormModes mode, TpsQuickBarInfo barInfo, int width)
		{
			_mode = mode;
			this.Bounds = new Rectangle(barInfo.BarLeft - width, barInfo.Top, width, barInfo.Height);
			this.BackColor = Color.WhiteSmoke;
		}
	}
}
