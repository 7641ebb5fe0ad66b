using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

/// <summary>The form for the big natural numbers calculator.<para></para>
/// Форма калькулятора больших натуральных чисел.</summary>
internal class MainForm : Form
{
	#region Fields

	private static string[] cmbTips =
	{
		"Permutations: P(n) = n!",
		"Sequences: A(n, k) = n! / (n - k)!",
		"Combinations: C(n, k) = n! / ((n - k)! * k!)",
	};

	private static string[] oprTips =
	{
		"Add (a + b), Shift - Increase (++)",
		"Subtract (a - b), Shift - Decrease (--)",
		"Multiply (a * b)",
		"Divide (a / b)",
		"Remainder (a % b)",
	};

	private static string[] plsTips =
	{
		"Power (a in b)",
		"Shift to the left (a << b), Shift: _ << 1",
		"Shift to the right (a >> b), Shift: _ >> 1",
	};

	private static string[] butTips =
	{
		"Fill in other formats (Shift - For current)",
		"Clear all inputs (Ctrl - Current)",
		"Close window (Shift - {0}. Alt - New window)",
	};

	private static string[] forTips =
	{
		"In Hexadecimal format (16)",
		"In Decimal format (10)",
		"In Octal format (8)",
		"In Binary format (2)",
	};

	private static string[] optTips =
	{
		"Auto fill in other formats (second set, down)",
		"Fill in spaced format (second set, down)",
		"Input digits in second set (hex... format)",
		"Use both data sets (up & down) in calculations",
		"Right zeros as e:N",
	};

	private static string
	fstTip1 = "1-st operand (decimal)",
	fstTip2 = "1-st operand (hex ... bin)",
	sndTip1 = "2-nd operand (decimal)",
	sndTip2 = "2-nd operand (hex ... bin)",
	rltTip1 = "= the result (decimal)",
	rltTip2 = "= the result (hex ... bin)",
	oprTip1 = "Last operation",
	remTip2 = "Remainder (2-nd number): {0}",
	cntTip1 = "Count of signs in current presentation",
	secTip2 = "Use 2-nd data set in calculations (or Shift-Click)",
	extTip1 = "Restart",
	extTip2 = "Completely",
	ShowTime = "Time: ",
	theText = "Big natural numbers (64)";

	static bool useRussian;            // Русский интерфейс
	static int fromSide;               // Отступ от края формы
	static int itemHeight;             // Высота полей ввода/вывода
	static int buttonWidth;            // Ширина большой кнопки по умолчанию
	static ArrayList forms = new ArrayList();     // Сделанные формы калькулятора
	static Font dialogFont = new Font("Courier New",  9); // Шрифт диалоговых окон
	static Font buttonFont = new Font("Courier New", 10); // Шрифт кнопок

	ToolTip toolTip;                    // Всплывающие подсказки

	InputText textA_1, textA_2, // a в десятичном и 16/8/2-ричном представлении
	          textB_1, textB_2, // b в десятичном и 16/8/2-ричном представлении
	          textR_1, textR_2; // r в десятичном и 16/8/2-ричном представлении

	CheckBox[] checks  = new CheckBox[5];    // Флажки: автоматом, пробелы, в нижнем, оба набора данных, e:N
	RadioButton[] radios = new RadioButton[4]; // Переключатели: 16/10/8/2
	InputText[] inputs = new InputText[6];

	int itemGap,                       // Отступ между полями и кнопками по вертикали
	    itemTop,                       // Y координата для следующего поля или кнопки
	    itemLeft,                      // Левая X координата для следующих полей и кнопок
	    itemRight;                     // Правая X координата для следующих полей и кнопок

	int index;                         // Номер создаваемого поля ввода

	bool inSetValues;                  // Процесс установки в поля больших чисел
	uint lastBase = 10;                // Основание системы счисления

	InputText lastFocused;             // Последнее поле с фокусом

	Rectangle bounds;                  // Запомненные размеры главной формы
	static bool mainMove = true;       // Перемещать диалоги относительно главного
	static RectangleConverter rectangleConverter = new RectangleConverter();

	static string     // Сохраняемые в файл переменные
	states = "DAS";   // Состояния переключателей и флажков
	static StringCollection
	values = new StringCollection(), // Значения полей ввода/вывода дополнительных окон
	others = new StringCollection(); // Дополнительные значения полей дополнительных окон
	static byte inExit;               // Происходит выход из программы (1 Application.Exit(), 2 SaveValues())
	#endregion

	#region Static constructor

	static MainForm()
	{
		if (Program.LargeFonts)
		{
			itemHeight = 30;
			buttonWidth = 91;
		}
		else
		{
			itemHeight = 25;
			buttonWidth = 78;
		}

		fromSide = dialogFont.Height;

		string culture = CultureInfo.CurrentCulture.EnglishName;
		int bracket = culture.IndexOf('(');
		// Cuts " (Russia)" style suffixes, so the check below sees only the language name; bracket
		// - 1 also drops the space.
		if (bracket > 0) culture = culture.Substring(0, bracket - 1);

		if (useRussian = culture == "Russian") // Замена текстов на русские
		{
			// Each public static field of Russian replaces the private static field of the same
			// name here; a name with no match makes GetField return null and throws.
			foreach (FieldInfo field in typeof(Russian).GetFields(BindingFlags.Static | BindingFlags.Public))
				typeof(MainForm).GetField(field.Name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, field.GetValue(null));
		}
	}

	#endregion

	#region Properties

	bool IsAuto {get{return checks[0].Checked;}} // Автоматом заполнять другой формат (у цифр .2)
	bool Spaces {get{return checks[1].Checked;}} // Заполнять цифры пробелами (у цифр .2)
	bool InDown {get{return checks[2].Checked;}} // Вводить данные .2 формата (reversed)
	bool InBoth {get{return checks[3].Checked;}} // Использование данных обоих форматов
	bool Shorts {get{return checks[4].Checked;}} // Заполнять правые нули как e:N
	bool InAuto {get {return IsAuto && !InBoth; }}  // Заполнение включено и не используются оба набора
	bool ToDown {get {return InAuto && !InDown; }}  // Вводить данные снизу в верхние формы

	uint InBase  // Основание системы счисления сверху
	{
		get
		{
				 if (InForm == 3) return  2;      // Бинарный формат
			else if (InForm == 2) return  8;      // Восьмеричный формат
			else if (InForm == 0) return 16;      // Шестнадцатеричный формат
			else                 return 10;      // Десятичный формат
		}
	}

	int InForm // Номер выбранного формата
	{
		get
		{
			for (int i = 0; i < 4; i++)
			{
				if (radios[i].Checked) return i;
			}

			return -1;
		}
	}

	public bool IsMainForm {get {return this == Program.TheForm;}}

	#endregion

	#region Constructor

	public MainForm()
	{
		forms.Add(this);

		this.Text = theText;               // Заголовок окна

		toolTip = new ToolTip();
		toolTip.ShowAlways = true;

		if (Program.TheForm == null) // Первая форма
		{
			Program.TheForm = this;
			this.MaximizeBox = false;
		}
		else // Не первая форма
		{
			this.ShowIcon = false; this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
		}

		this.Font = dialogFont;
		int fromTop = fromSide;

		bool large = Program.LargeFonts;

		itemGap     = fromSide / (large ? 3 : 2);
		// itemGap is reduced after itemTop is set, so the first field is placed at fromTop
		// unaffected.
		itemTop  = fromTop;
		itemGap--;
		itemLeft = InputText.LabelSizeL + 4;
		itemRight = ClientSize.Width - InputText.LabelSizeR - 4;

		textA_1 = AddTextBox("a", fstTip1); textB_1 = AddTextBox("b", sndTip1); textR_1 = AddTextBox("=", rltTip1); itemTop += itemGap;
		textA_2 = AddTextBox("a", fstTip2); textB_2 = AddTextBox("b", sndTip2); textR_2 = AddTextBox("=", rltTip2); itemTop += itemGap;

		string[] operations = "+,−,×,/,%".Split(',');
		string[] buttons = "Fill,Clear,Exit".Split(',');
		string[] formats = "Hex,Dec,Oct,Bin".Split(',');
		string[] options = "Auto,Spaces,2-nd,Calc,e:N".Split(',');
		string[] primary = "**,<<,>>".Split(',');     // Степень и сдвиги
		string[] series  = "Pn,An,Cn".Split(',');     // Комбинаторика

		int left = itemLeft, right = itemRight, i;
		string help;

		for (i = 0; i < formats.Length; i++)
		{
			radios[i] = AddRadio(formats[i], forTips[i], true);
		}

		// Right-aligned controls are laid out from the right edge, so the list is walked backwards
		// to keep it in reading order.
		for (i = options.Length - 1; i >= 0; i--)
		{
			checks[i] = AddCheck(options[i], optTips[i], false);
		}

		itemTop += itemHeight + itemGap * 2; itemRight = right; itemLeft = left;

		for (i = 0; i < operations.Length; i++)
		{
			AddButton(operations[i], oprTips[i], true);
		}

		itemLeft += itemGap;

		if (large)
			itemGap += 2;

		for (i = 0; i < primary.Length; i++)
		{
			AddButton(primary[i], plsTips[i], true);
		}

		itemLeft += itemGap;

		for (i = 0; i < series.Length; i++)
		{
			AddButton(series[i], cmbTips[i], true);
		}

		itemLeft += itemGap;
		AddButton("<->", "b -> a -> ..., Alt: a -> b -> ..., Ctrl: c -> b, Shift: c -> a", true);
		itemGap++;

		// Built right to left, like the check boxes, so Fill, Clear, Exit end up in that order at
		// the right edge.
		for (i = buttons.Length - 1; i >= 0; i--)
		{
			help = butTips[i];
			// Only the Exit tip has a {0} placeholder.
			if (i == 2) help = string.Format(help, (IsMainForm) ? extTip1 : extTip2);
			AddButton(buttons[i], help, false);
		}

		textR_1.ReadOnly = true;
		textR_2.ReadOnly = true;

		InputText.FocusChanged += TextBox_FocusChanged;
		InputText.ValueChanged += TextBox_ValueChanged;
		InputText.LabelClick += TextBox_LabelClick;

		StartPosition = FormStartPosition.Manual;
		ClientSize = new Size(large ? 894 : 784, itemTop + itemHeight + fromSide);
		// Minimum size is fixed here, and the height is locked at this value through MaximumSize.
		MinimumSize = this.Size;
		MaximumSize = new Size(SystemInformation.PrimaryMonitorMaximizedWindowSize.Width, Height);
		Icon = new Icon(GetType(), "Project.ico");
	}

	#endregion

	// Добавление элементов управления
	#region Add controls

	void AddControl(Control control, string name, string help, bool fromLeft, bool autoSize)
	{
		control.Name = control.Text = name; SetToolTip(control, help);
		control.Parent = this; control.AutoSize = autoSize;
		control.Top = itemTop + (itemHeight - control.Height) / 2;

		if (fromLeft)
		{
			control.Left = itemLeft;
			itemLeft += control.Width + itemGap;
		}
		else
		{
			control.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			control.Left = itemRight - control.Width;
			itemRight -= control.Width + itemGap;
		}
	}

	// Добавляем переключатель на закладку
	RadioButton AddRadio(string name, string help, bool fromLeft)
	{
		RadioButton radio = new RadioButton();
		radio.FlatStyle = Common.CheckStyle;
		AddControl(radio, name, help, fromLeft, true);
		radio.CheckedChanged += Radio_CheckedChanged;

		return radio;
	}

	// Добавляем флажок на закладку
	CheckBox AddCheck(string name, string help, bool fromLeft)
	{
		CheckBox check = new CheckBox();
		check.FlatStyle = Common.CheckStyle;
		AddControl(check, name, help, fromLeft, true);
		check.CheckedChanged += CheckBox_CheckedChanged;

		if (!fromLeft) check.CheckAlign = check.TextAlign = ContentAlignment.MiddleRight;

		return check;
	}

	// Добавляем кнопку
	Button AddButton(string name, string help, bool fromLeft)
	{
		Button button = new Button();
		button.FlatStyle = Common.ButtonStyle;
		button.Height = itemHeight;
		button.Font = buttonFont;
		bool large = Program.LargeFonts;

		button.Width = name.Length == 1 ? itemHeight + (large ? 3 : 2) :
		               name.Length == 2 ? itemHeight + (large ? 10 : 9) :
		               name.Length == 3 ? itemHeight + (large ? 17 : 16) : buttonWidth;

		AddControl(button, name, help, fromLeft, false);
		button.Click += Button_Click;

		return button;
	}

	// Добавляем большое число
	InputText AddTextBox(string name, string help)
	{
		InputText text = new InputText(name, help);
		text.Parent = this; text.Top = itemTop; text.Width = ClientSize.Width;
		itemTop = text.Bottom + itemGap;
		SetToolTip(text.textBox, help);
		SetToolTip(text.labelLt, help);
		SetToolTip(text.labelRt, help);
		text.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

		return inputs[index++] = text;
	}

	#endregion

	// Заполнение текущих или всех полей производным значением

	#region Fill

	void Fill(bool force)
	{
		if (!inSetValues)
		{
			if (force || ToDown || InBoth)
			{
				inSetValues = true;
				// Sources are fields 0..2 or, when input is in the lower set or both sets are
				// used, fields 3..5.
				int index = (InDown || InBoth) ? 3 : 0;
				// inSetValues keeps the ValueChanged handlers from starting another fill while
				// these fields are being set.
				for (int i = 0; i < 3; i++) Fill(index + i, force);
				inSetValues = false;
			}
		}
	}

	// Заполнение поля производным значением по индексу
	void Fill(int index, bool force)
	{
		if (index < 0) return; // Нечего заполнять

		bool both = InBoth;
		bool down = index < 3;

		InputText
		input = inputs[index], // Основное поле
		other = both ? input : down ? inputs[index + 3] : // Производное поле (в другой форме)
		               inputs[index - 3];

		uint inBase = InBase, myBase =
		(both ? lastBase : down ? 10 : inBase), // Основания: сворачиваемой (нажатая) части

		otherBase = both ? inBase : down ? inBase : 10; // Основания: развёртываемой (ненажатой) части

		if (!input.IsEmpty) // Основное поле не пустое
		{
			bool shorts = Shorts; BigUnsigned number = input.Datum;

			// A stored number is used when present; otherwise the text is parsed in the source
			// base.
			if (BigUnsigned.IsNull(number) || number.IsInvalid) number = BigUnsigned.Parse(input.Value, myBase);

			// Index 2 and 5 are result fields; they are rewritten only on a forced fill.
			if (index % 3 == 2)
			{

				if (force) input.SetValue(number, myBase, shorts); // Нужно заполнить "основное" поле производным значением
			}

			other.SetValue(number, otherBase, shorts);           // Заполняем поле производным значением
		}
		else other.Value = "";                              // Основное поле пустое
	}

	#endregion

	#region Space

	// Заполнение полей пробелами через каждые ...
	void SetSpace(bool reset)
	{
		int spaces = Spaces ? BigUnsigned.GetSpaces(InBase) : 0;

		textA_2.SetSpace(spaces, reset);
		textB_2.SetSpace(spaces, reset);
		textR_2.SetSpace(spaces, reset);
	}
	#endregion

	// Обработка событий

	#region Events

	// Щелчок по названию поля
	static void TextBox_LabelClick(object sender, EventArgs ea)
	{
		InputText text = sender as InputText;

		if (Common.IsControl && !text.IsEmpty)
		{
			SetToClipboard(text.textBox.Text);
		}
		else if (Common.IsShift && !text.ReadOnly)
		{
			try
			{
				if (Clipboard.ContainsText()) text.Value = Clipboard.GetText();
			}
			catch {}
		}
	}

	// Запоминание последнего поля с фокусом
	void TextBox_FocusChanged(object sender, EventArgs ea)
	{
		InputText text = sender as InputText;

		// The handlers are static events shared by every window, so each form ignores fields of
		// other forms.
		if (text.FindForm() != this) return;
		lastFocused = text;
	}

	// При изменении значения поля
	void TextBox_ValueChanged(object sender, EventArgs ea)
	{
		InputText text = sender as InputText;
		if (text.FindForm() != this) return;

		if (InAuto && !inSetValues)
		{
			bool down = InDown;
			int index = Array.IndexOf(inputs, sender);

			// Сделать "базовым" только что изменённое поле
			if ((!down && index < 3) || (down && index >= 3)) Fill(index, false);
		}

		string help = text.helpText;
		if (text.ForCount) help = cntTip1;
		else if (text.SetCount) help += " - " + text.Length.ToString();
		SetToolTip(text.labelLt, help);
	}

	// При изменении переключателя
	void Radio_CheckedChanged(object sender, EventArgs ea)
	{
		RadioButton radio = sender as RadioButton;

		if (radio.Checked)
		{
			Cursor.Current = Cursors.WaitCursor;

			bool toDown = InBoth || ToDown;   // Вводить данные снизу в верхние формы

			if (IsAuto) SetSpace(!toDown);      // Установка пробелов в выходных данных
			if (toDown) Fill(false);            // Заполнение полей при вводе данных в нижние поля

			// Stored after the fill, so Fill still converts from the previous base.
			lastBase = InBase;                  // Основание системы счисления
		}

		EndAction();
	}

	// При смене флажков
	void CheckBox_CheckedChanged(object sender, EventArgs ea)
	{
		CheckBox check = sender as CheckBox; if (check.FindForm() != this) return;
		string name = check.Name;
		bool e = name == "e:N", s = name == "2-nd", c = name == "Calc", a = name == "Auto", p = name == "Spaces";

		Cursor.Current = Cursors.WaitCursor;

		if (c) // Входные величины складываются/вычитаются
		{
			// With both sets used, auto fill and the Fill button are turned off.
			bool both = InBoth; checks[0].Visible = Controls["Fill"].Enabled = !both;
			SetToolTip(checks[2], both ? secTip2 : optTips[2]);
		}

		if (c || s) ReadOnly();             // Разрешить/запретить ввод с "нижней" цифровой строки
		if (a || p) SetSpace(true);         // Перерисовка пробелов в выходных величинах
		// Only the e:N change forces result fields to be redrawn.
		if (c || a || e) Fill(e);           // Заполнение полей неподвижных величин

		EndAction();
	}

	// Нажатие на кнопку
	void Button_Click(object sender, EventArgs ea)
	{
		InputText first = lastFocused;
		string name = (sender as Button).Name;

		bool alt   = ((ModifierKeys & Keys.Alt)     != 0); // Изменить верхние и нижние числа местами
		bool shift = Common.IsShift;      // Использовать нижние числа/увеличить на единицу
		bool ctrl  = Common.IsControl;    // Работать по указанному адресу
		bool none  = Common.IsNone;       // Изменить верхние и нижние цифровые строки

		Cursor.Current = Cursors.WaitCursor; // Начало операции

		if (name == "Fill") // Заполнить и проверить остальные представления введённых данных
		{
			int index = Array.IndexOf<InputText>(inputs, first);

			if (!shift || index < 0) Fill(true);
			else Fill((!InDown && !InBoth) ? index % 3 : index, false);
		}
		else if (name == "Clear") // Очищаем поля с большими числами
		{
			Clear(!ctrl, shift);
		}
		else if (name.StartsWith("Exit")) // Выход из программы
		{
			if (alt) Open(); else Exit();
		}
		else // Действия
		{
			InputText
			inputA,   // Первое  большое число
			inputB,   // Второе         число
			inputR,   // Результат      числа
			inputP;   // Другой формат  числа

			bool shorts = Shorts, auto = InAuto;

			// Lower fields are used when typing there, or in both-sets mode with the lower set chosen
			// or Shift held.
			bool toDown = InDown || InBoth && (InDown || shift); // Все данные в нижней строке

			if (toDown) // Данные только в нижней цифровой строке
			{
				inputA = textA_2; inputB = textB_2; inputR = textR_2; inputP = textR_1;
			}
			else
			{
				inputA = textA_1; inputB = textB_1; inputR = textR_1; inputP = textR_2;
			}

			string strA = inputA.Value, strB = inputB.Value; // Операнды
			string strR = inputR.Value, nameR = rltTip1;     // Результат и наименование вычисления

			if (name == "<->") // Изменение цифровых строк местами
			{
				string txA = strA, txB = strB, txR = strR;

				if (strR != "") // Есть значение результата
				{
					if (alt) { txA = strR; txB = strA; txR = strB; }             // a -> b    , b -> r, r -> a
					else if (none) { txA = strB; txB = strR; txR = strA; }       // b -> a, r -> b    , a -> r
					else if (shift) txA = strR; else if (ctrl) txB = strR;       // r -> a или r -> b
				}
				else { txA = strB; txB = strA; }                                 // b -> a    , a -> b

				inputR.NameR = "=";
				if (auto) inputP.NameR = "=";

				inputA.Value = txA; inputB.Value = txB; inputR.Value = txR;       // Изменяем цифровые строки местами
			}
			else // Выполнение действия
			{
				BigUnsigned n = BigUnsigned.Invalid, rr = BigUnsigned.Invalid; uint radix = toDown ? InBase : 10;
				DateTime startTime = DateTime.Now;

				try
				{
					// Only + − << >> step the focused field; other operations with Shift use the lower set.
					if (shift && (name == "+" || name == "−" || name == "<<" || name == ">>")) // Добавление/вычитание единицы или сдвиг на 1 в поле (Shift+Click)
					{
						// Fields 0..2 are decimal and 3..5 use the selected base.
						radix = Array.IndexOf<InputText>(inputs, first) < 3 ? 10 : InBase;
						BigUnsigned aa = BigUnsigned.Parse(first.Value, radix);
						if (name == "+") aa = BigUnsigned.Inc(aa);
						else if (name == "−") aa = BigUnsigned.Dec(aa);
						else if (name == ">>") aa = BigUnsigned.Shr(aa, 1);
						else if (name == "<<") aa = BigUnsigned.Shl(aa, 1);
						if (!aa.IsInvalid) first.SetValue(aa, radix, shorts);
					}
					else // Вычисление по двум операндам
					{
						if (alt) strA = strR; // Alt+Click: результат вместо a

						BigUnsigned aa = BigUnsigned.Parse(strA, radix), bb = BigUnsigned.Parse(strB, radix);

						#region Actions

						if (name == "**" || name == "<<" || name == ">>")
						{
							// Power and shift counts must fit in an int; otherwise the result is
							// BigUnsigned.One.
							if (bb.CanInt32) // Число помещается в Int32
							{
								int nB = (int)bb;

								// For >> the bits shifted out are returned in rr and shown as a
								// remainder.
								n = name == "**" ? BigUnsigned.Pow(aa, nB) : name == "<<" ? BigUnsigned.Shl(aa, nB) :
								    BigUnsigned.Shr(aa, nB, out rr, true);
							}
							else
							{
								n = BigUnsigned.One;
							}
						}
						else switch (name)
							{
								case "+": n = aa + bb; break;
								case "−": n = aa - bb; break;
								case "×": n = aa * bb; break;
								case "%": n = aa % bb; break;
								case "/": n = BigUnsigned.DivRem(aa, bb, out rr); break;
								case "Pn": n = BigUnsigned.Factorial(aa); break;
								case "An": n = BigUnsigned.Permutations(aa, bb); break;
								case "Cn": n = BigUnsigned.Combinations(aa, bb); break;
							}
						#endregion
					}
				}
				catch(Exception ex)
				{
					inputR.Error = ex.Message;
				}

				// n stays Invalid when parsing or the operation throws, so the error text set above is
				// left as it is.
				if (!n.IsInvalid) // Результат был вычислен
				{
					inputR.SetValue(n, radix, shorts);
					inputR.NameR = name; if (auto) inputP.NameR = name;      // Выполненное действие в строке состояний

					nameR = oprTip1;

					if (!rr.IsInvalid) // Вычисление остатка
					{
						string rrTxt = rr.ToString(radix);
						// "0" marks an exact result and "!" a non-zero remainder.
						inputR.Other = rrTxt; inputR.NameR = rr.IsZero ? "0" : "!";
						nameR = string.Format(remTip2, rrTxt);
					}
				}

				TimeSpan t1 = DateTime.Now - startTime;

				// Run time is added to the tip only when the operation took over two seconds.
				if (t1 > TimeSpan.FromSeconds(2)) nameR = nameR + "\n" + ShowTime + t1.ToString();
			}

			SetToolTip(inputR.labelRt, nameR);
		}

		EndAction(); // Окончание операции
	}

	// Перемещение в определённое место экрана
	public enum MoveKeys
	{
		/// <summary>
		/// Values are chosen to match ScreenPosition by number when cast in ProcessDialogKey;
		/// PageDown and PageUp share values with Next and Prior.
		/// </summary>
		End = 1, Down, Next, PageDown = Next,
		Left, Right = 6,
		Home, Up, Prior, PageUp = Prior,
	}
	#endregion

	#region Form Events

	// Обработка перемещения и размеров главного окна
	protected override void OnLoad(EventArgs ea)
	{
		base.OnLoad(ea);
		LoadValues();
		EndAction();
	}

	// Создание или перевод фокуса к окну
	void Open()
	{
		MainForm openForm = null, thisForm = Program.TheForm;

		if (!Common.IsShift)
			foreach (MainForm form in forms)
				if (!form.Visible)
				{
					openForm = form;
					break;  // Найдено скрытое окно
				}

		if (openForm == null) openForm = new MainForm(); // Создание нового окна

		// With three or more forms, a new one is not placed under the main window; OnMove then
		// stacks the visible ones.
		if (mainMove && forms.Count < 3) // Три и более форм начинают не смыкаться
		{
			openForm.Left = thisForm.Left; openForm.Top = thisForm.Bottom;
		}

		openForm.Show();
		// A null argument marks an internal call, so base.OnMove and its Move event are skipped.
		thisForm.OnMove(null);
		openForm.Activate();
	}

	// Обработка перемещения и размера главного окна
	protected override void OnMove(EventArgs ea)
	{
		if (ea != null) base.OnMove(ea);
		if (IsMainForm && WindowState == FormWindowState.Normal)
		{
			bounds = Bounds;

			if (!mainMove) return;
			Rectangle bound = Common.InBounds(this, bounds, true);
			int bottom = bound.Bottom, top = bound.Top;

			foreach (MainForm form in forms)
				if (form != this && form.Visible && form.WindowState == FormWindowState.Normal)
				{
					Rectangle rect = Common.InBounds(form, SystemInformation.WorkingArea, false);
					int fullHeight = form.Height,
					    heightTop = top - rect.Top,
					    heightBottom = rect.Bottom - bottom,
					    h = form.ClientSize.Height;

					// Stops at the first form that fits neither above nor below; later forms are
					// not moved either.
					if (heightTop < h && heightBottom < h) return; // Нет места для размещения

					// Forms are stacked outward: top and bottom move with every form placed.
					if (heightTop > heightBottom) form.Top = top = top - fullHeight; // Ставим сверху
					else { form.Top = bottom; bottom += fullHeight; }               // Снизу

					form.Left = Left;
				}
		}
	}

	protected override void OnSizeChanged(EventArgs ea)
	{
		base.OnSizeChanged(ea);

		if (IsMainForm)
		{
			FormWindowState state = WindowState;
			// Minimized or maximized state is copied to all other visible forms; in normal state
			// only the width follows.
			bool other = !(state == FormWindowState.Normal);
			if (!other) bounds = Bounds;

			foreach (MainForm form in forms)
				if (form != this && form.Visible && (other || form.WindowState == FormWindowState.Normal))
				{
					if (other) form.WindowState = state; // Свёрнуто или развёрнуто
					else if (mainMove) form.Width = Width;
				}
		}
	}

	#region Text

	// Нажатие клавиш
	protected override bool ProcessDialogKey(Keys keyData)
	{
		string nameOf = null; int index = -1, index2 = -1;
		Keys key = keyData & Keys.KeyCode, modifiers = keyData & Keys.Modifiers;
		bool shift = (modifiers & Keys.Shift) != 0;
		// Keys.Clear is sent by numpad 5 with NumLock off, so it is treated as NumPad5.
		if (key == Keys.Clear) key = Keys.NumPad5;

		if (modifiers == Keys.Alt) // Alt+
		{
			if (key == Keys.Up || key == Keys.Down) // Смена окна
			{
				int back = key == Keys.Up ? -1 : 1;
				int index3 = forms.IndexOf(this) + back;

				while (index3 >= 0 && index3 < forms.Count)
				{
					MainForm form = (MainForm)forms[index3]; if (!form.Visible) { index3 += back; continue; }
					form.WindowState = FormWindowState.Normal; form.Activate(); break;
				}
				return true;
			}

			switch (key)
			{
				case Keys.H:
				case Keys.X: index = 0; break;
				case Keys.D: index = 1; break;
				case Keys.O: index = 2; break;
				case Keys.B: index = 3; break;

				case Keys.A: index2 = 0; break;
				case Keys.S: index2 = 1; break;
				case Keys.N: index2 = 2; break;
				case Keys.C: index2 = 3; break;
				case Keys.E: index2 = 4; break;

				case Keys.Add     : nameOf = "+"; break;
				case Keys.Divide  : nameOf = "/"; break;
				case Keys.Subtract: nameOf = "−"; break;
				case Keys.Multiply: nameOf = "×"; break;

				case Keys.M: mainMove = !mainMove; return true;
			}
		}
		else if ((modifiers & Keys.Control) != 0)
		{
			if ((modifiers & Keys.Alt) != 0)
			{
				bool arrows = key >= Keys.PageUp && key <= Keys.Down;
				bool num = key >= Keys.NumPad1 && key <= Keys.NumPad9;
				if (!num && !arrows) return base.ProcessDialogKey(keyData);
				Type t = typeof(MoveKeys), s = typeof(ScreenPosition);
				// Numpad 1..9 map to positions 1..9; arrow and page keys map through the MoveKeys
				// names.
				Common.MoveInScreen(this, (ScreenPosition)Enum.ToObject(s, num ? key - Keys.NumPad1 + 1 : (int)Enum.Parse(t, key.ToString())));
				return true;
			}

			switch (key)
			{
				case Keys.C        : Clear(shift, true); return true;    // Очистка всех данных
				case Keys.J        : (shift ? Program.TheForm : this).WindowState = FormWindowState.Minimized; return true;
				case Keys.N        :
				case Keys.O        : Open();         return true;    // Открытие нового окна
				case Keys.Q        :
				case Keys.E        : Exit();         return true;    // Досрочное закрытие программы

				case Keys.Add      : nameOf = "+";   break;  // Итог    = arg1 .Ctrl.+ arg2
				case Keys.Divide   : nameOf = "/";   break;  // Итог    = arg1 .Ctrl./ arg2
				case Keys.Subtract : nameOf = "−";   break;  // Итог    = arg1 .Ctrl.- arg2
				case Keys.Multiply : nameOf = "×";   break;  // Итог    = arg1 .Ctrl.* arg2

				case Keys.Oemcomma : nameOf = "<<";  break;  // a .Ctrl.<<  b
				case Keys.OemPeriod: nameOf = ">>";  break;  // a .Ctrl.>>  b
				case Keys.OemQuestion:
				case Keys.F        : nameOf = "Fill"; break; // Заполнение полей производными значениями
			}
		}
		else if (key == Keys.F1) // Справка
		{
			string path = "\"BigNumbers ({0}).txt\"";
			// The path is quoted because it contains spaces and brackets.
			Process.Start(useRussian ? string.Format(path, "RUS") : string.Format(path, "ENG"));

			return true;
		}
		else if (key == Keys.Escape) // Очистка "последних" данных с удалением доп. инфы
		{
			Clear(shift, false);
			return true;
		}

		if (index >= 0) radios[index].Checked = true; // Выбор другого формата выходных данных
		else if (nameOf != null) ((Button)Controls[nameOf]).PerformClick(); // Операция
		else if (index2 >= 0) checks[index2].Checked = !checks[index2].Checked; // Флажки операций
		else return base.ProcessDialogKey(keyData);

		return true;
	}

	#endregion

	#endregion

	#region Other

	void Clear(InputText inputText, bool other)
	{
		if (inputText != null) { inputText.Clear(other); SetToolTip(inputText.labelRt, inputText.helpText); }
	}

	// Очистка произвольного или всех полей
	void Clear(bool all, bool other)
	{
		// Clears only the last focused field, which may be null.
		if (!all) Clear(lastFocused, other);
		else foreach (InputText textBox in inputs) Clear(textBox, other);
	}

	// Завершение обработки событий
	void EndAction()
	{
		// Skipped during exit, while values are being set, and before the form is shown.
		if (inExit == 0 && !inSetValues && Visible)
		{
			InputText control = lastFocused;
			if (control == null || InAuto)
			{
				int index = Array.IndexOf<InputText>(inputs, control);

				if (InDown)
				{
					// With auto fill, focus is moved to the first field of the set being typed
					// into.
					if (index < 3) control = inputs[3];
				}
				else if (index > 2) control = inputs[0];
			}

			if (control != null) control.SetFocus();
			// Big results can be large, so memory is collected after each action.
			GC.Collect();
			Cursor.Current = Cursors.Arrow;
		}
	}

	// Разрешить/запретить изменения
	void ReadOnly()
	{
		inputs[0].ReadOnly = inputs[1].ReadOnly = InDown && !InBoth;
		inputs[3].ReadOnly = inputs[4].ReadOnly = !InDown && !InBoth;
	}

	#region ToolTip

	void SetToolTip(Control control, string text)
	{
		// On older Windows the tip text is padded with a space on each side of every line.
		if (!string.IsNullOrEmpty(text) && Program.PrevWindows)
		{
			if (!text.Contains("\n")) {text = " " + text + " ";}
			else
	    	{
				string[] buffer = text.Split('\n');
				for (int i = buffer.Length - 1; i >= 0; i--) buffer[i] = " " + buffer[i] + " ";
				text = string.Join("\n", buffer);
			}
		}

		toolTip.SetToolTip(control, text);
	}

	static void SetToClipboard(string text) {try {Clipboard.SetText(text);} catch {}}
	#endregion

	#region File

	void LoadValues()
	{
		inSetValues = true;
		ReadValues("BN_States.txt", 0);
		ReadValues("BN_Values.txt", 2);
		inSetValues = false;
	}

	void FromStates(string states)
	{
		foreach (CheckBox check in checks)
			check.Checked = Common.Contains(states, check.Name[0]);

		foreach (RadioButton radio in radios)
			radio.Checked = Common.Contains(states, radio.Name[0]);
	}

	void ReadValues(string fileName, int index)
	{
		StreamReader reader = null;
		bool mainA = IsMainForm;
		string text;
		bool isSeries = false;

		// Extra windows and a missing file fall back to values kept in memory.
		if (!mainA || !File.Exists(fileName))
		{
			if (index == 0)
			{
				FromStates(states); if (!mainA) Width = Program.TheForm.Width; Common.MoveInScreen(this, ScreenPosition.Center);
			}
			else
			{
				if (!mainA)
				{
					// Each extra window takes the next block of six stored values: the second form
					// in the list reads entries 0..5, the third reads 6..11, and so on.
					index = (forms.Count - 2) * 6;

					foreach (InputText input in inputs)
					{
						if (index <= values.Count - 1) input.Value = values[index];
						if (index <= others.Count - 1) input.Other = others[index];
						index++;
					}
				}
			}

			return;
		}

		try
		{
			reader = new StreamReader(fileName);

			while ((text = reader.ReadLine()) != null)
			{
				text = text.Trim();
				if (text == "") continue;
				else if (text == "&")
				{
					// "&" ends one window's block, so later blocks are kept in values/others for
					// extra windows rather than written into this form's fields.
					index = 2;
					isSeries = true;
					continue;
				}
				else if (index == 0)
				{
					// Only the main form takes its bounds from the file.
					if (mainA) Bounds = ((Rectangle)rectangleConverter.ConvertFromInvariantString(text));
				}
				else if (index == 1) FromStates(states = text);
				else
				{
					// "-" is how SaveValues writes an empty field.
					if (text == "-") text = "";

					// Index 2..7 are the six field values and 8..13 the six extra values; index 0
					// is the bounds line and 1 the states line.
					if (index < 8) // Значения полей
					{
						if (isSeries) values.Add(text); else inputs[index - 2].Value = text;
					}
					else if (index < 14) // Дополнительные значения полей
					{
						if (isSeries) others.Add(text); else inputs[index - 8].Other = text;
					}
				}

				index++;
			}
		}
		catch { }

		if (reader != null) reader.Close();
	}

	void SaveValues()
	{
		StreamWriter writer = null;

		try
		{
			writer = new StreamWriter("BN_States.txt");

			writer.WriteLine(rectangleConverter.ConvertToInvariantString(bounds));

			string text = null;

			foreach (CheckBox check in checks)
				if (check.Checked) text += check.Name[0];
			foreach (RadioButton radio in radios)
				if (radio.Checked) text += radio.Name[0];

			// "-" keeps the states line present when nothing is checked.
			writer.WriteLine(string.IsNullOrEmpty(text) ? "-" : text);
		}
		catch { }

		if (writer != null) writer.Close();

		writer = null;

		try
		{
			writer = new StreamWriter("BN_Values.txt");

			// Only forms with at least one non-empty field or extra value are written, and each
			// gets one block ended by "&", so the block order follows the order of the forms list.
			foreach (MainForm form in forms)
				foreach (InputText ip in form.inputs)
					if (!ip.IsEmpty || !ip.NoOther)
					{
						foreach (InputText io in form.inputs)
							writer.WriteLine(io.IsEmpty ? "-" : io.Value);

						// The blank line is skipped on reading but still counted, so the extra
						// values start at index 8 of the block.
						writer.WriteLine();

						foreach (InputText io in form.inputs)
							writer.WriteLine(io.NoOther ? "-" : io.Other);

						writer.WriteLine("&");
						break;
					}
		}
		catch { }

		if (writer != null) writer.Close();
	}
	#endregion

	// Выход из программы
	public void Exit()
	{
		if (IsMainForm)
		{
			inExit = 1;
			if (Common.IsShift) Application.Restart(); else Application.Exit();
		}
		else Close();
	}

	// При закрытии окна
	protected override void OnFormClosing(FormClosingEventArgs ea)
	{
		CloseReason cr = ea.CloseReason;

		// The main form, or any close not started by the user (shutdown, Application.Exit), saves
		// all windows once; inExit = 2 stops every later form from saving again.
		if (IsMainForm || cr != CloseReason.UserClosing && cr != CloseReason.None)
		{
			// Several forms get OnFormClosing during one exit, and only the first may write the
			// files.
			if (inExit != 2) SaveValues();
			inExit = 2;
		}
		else
		{
			if (inExit == 0)
			{
				if (!Common.IsShift) // Спрятать окно
				{
					ea.Cancel = true;
					Hide();
				}
				else // Убить окно
				{
					forms.Remove(this);
					// The static events would keep this window alive and its handlers running.
					InputText.FocusChanged -= TextBox_FocusChanged;
					InputText.ValueChanged -= TextBox_ValueChanged;
					InputText.LabelClick -= TextBox_LabelClick;
				}
			}
		}

		base.OnFormClosing(ea);
	}
	#endregion

}
