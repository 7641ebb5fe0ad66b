/*
 * Helpers for WinForms forms: MoveInScreen snaps a form to an edge, a corner or the center of the
 * working area, after InBounds adjusts that area by the form's border size when
 * Program.NextWindows is set and the form has a border. Flat style defaults, modifier-key checks
 * read at call time and small string helpers sit alongside.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal static class Common {
	
	public static void MoveInScreen(Form form, ScreenPosition edge) {
		Rectangle r = form.Bounds;
		Rectangle s = InBounds(form, SystemInformation.WorkingArea, false);
		// e and b are the largest left and top that keep the whole form inside the area.
		int x = r.Left,
			y = r.Top,
			l = s.Left,
			t = s.Top,
			e = s.Right - r.Width,
			b = s.Bottom - r.Height;
		switch (edge) {
			case ScreenPosition.Top:
				y = t;
				break;
			case ScreenPosition.Left:
				x = l;
				break;
			case ScreenPosition.Right:
				x = e;
				break;
			case ScreenPosition.Bottom:
				y = b;
				break;
			case ScreenPosition.LeftTop:
				x = l;
				y = t;
				break;
			case ScreenPosition.RightTop:
				x = e;
				y = t;
				break;
			case ScreenPosition.LeftBottom:
				x = l;
				y = b;
				break;
			case ScreenPosition.RightBottom:
				x = e;
				y = b;
				break;
			case ScreenPosition.Center:
				// Midway between the near and far edges of the working area.
				x = (l + e) / 2;
				y = (t + b) / 2;
				break;
		}
		form.Location = new Point(x, y);
	}
	
	public static Rectangle InBounds(Form form, Rectangle rect, bool client) {
		if (Program.NextWindows && form.FormBorderStyle != FormBorderStyle.None) {
			// Outer width minus client width minus 2: 816 and 800 give 14, so the width grows by
			// 14, the height by 7 and X moves left by 7; with client set it shrinks by the same
			// amounts.
			int border = form.Width - form.ClientSize.Width - 2;
			if (client) {
				border = -border;
			}
			rect.Width += border;
			border /= 2;
			rect.Height += border;
			rect.X -= border;
		}
		return rect;
	}
	
	public static FlatStyle CheckStyle = FlatStyle.Flat,
		ButtonStyle = FlatStyle.Popup;
	public static BorderStyle TextBoxStyle = BorderStyle.FixedSingle;

	public static bool IsShift {
		get { return (Control.ModifierKeys & Keys.Shift) != 0; }
	}
	
	public static bool IsControl {
		get { return (Control.ModifierKeys & Keys.Control) != 0; }
	}
	
	public static bool IsNone {
		get { return Control.ModifierKeys == Keys.None; }
	}

	public static bool Contains(string item, char chr) {
		return item != null && item.IndexOf(chr) >= 0;
	}
	
	public static string RemoveSpace(string item) {
		// Null or empty gives "", a string without spaces comes back as is, and only ' '
		// characters are removed.
		return string.IsNullOrEmpty(item) ? "" : !Contains(item, ' ') ? item :
			item.Replace(" ", "");
	}

}
