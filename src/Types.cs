/// <summary>
/// Numbers both enums as on a numeric keypad, 7-9 top, 1-3 bottom; Next and Prior alias PageDown,
/// PageUp.
/// </summary>
public enum  MoveKeys {
	End = 1, Down = 2, Next = MoveKeys.PageDown, PageDown = 3,
		Left = 4, Right = 6, Home = 7, Up = 8, Prior = MoveKeys.PageUp,
		PageUp = 9
}

public enum ScreenPosition {
	LeftBottom = 1, Bottom = 2, RightBottom = 3,
		Left = 4, Center = 5, Right = 6,
		LeftTop = 7, Top = 8, RightTop = 9
}
