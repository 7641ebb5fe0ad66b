/*
 * Provides a numeric entry field: a right-aligned text box between two labels, with optional digit
 * grouping every space characters, an alternate text (Other) and a paired number (Datum). Values
 * given through SetValue go to SetText, which regroups the digits and keeps the caret at the same
 * distance from the end. Typed text reaches TextBox_TextChanged, which invalidates Datum,
 * regroups, shows the length in the left label and raises ValueChanged. The events are static and
 * shared by every instance, so handlers tell fields apart by sender.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

internal class InputText : UserControl {

    internal Label labelLt;
    internal Label labelRt;
    internal TextBox textBox;
    private int space;
    private string label;
    internal readonly string helpText;
    /// <summary>
    /// Being static, one subscription covers every instance; the control passes itself as sender
    /// and null as the event arguments.
    /// </summary>
    static public EventHandler ValueChanged;
    static public EventHandler FocusChanged;
    static public EventHandler LabelClick;
    static public int LabelSizeL;
    static public int LabelSizeR;
    static InputText() {
        if (Program.LargeFonts) {
            LabelSizeL = 36;
            LabelSizeR = 26;
        } else {
            LabelSizeL = 30;
            LabelSizeR = 22;
        }
    }
    public InputText(string label, string helpText) {
        textBox = new TextBox();
        labelLt = new Label();
        labelRt = new Label();

        textBox.Parent =
            labelLt.Parent =
            labelRt.Parent = this;

        textBox.MaxLength = 0;
        textBox.BorderStyle = Common.TextBoxStyle;
        textBox.TextAlign = HorizontalAlignment.Right;
        labelRt.TextAlign = ContentAlignment.MiddleLeft;
        labelLt.TextAlign = ContentAlignment.MiddleRight;

        textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left |
                         AnchorStyles.Right;
        labelRt.Anchor = AnchorStyles.Top | AnchorStyles.Right;

        Name = NameL = NameR =
            this.label = label;
        this.helpText = helpText;
        Size = new Size(200, textBox.Height + 1);
        labelLt.Width = LabelSizeL;
        labelRt.Width = LabelSizeR;
        labelLt.Height =
        labelRt.Height = textBox.Height;
        // With small fonts the right label starts at 200 - 22 = 178 and the text box spans 34 to
        // 174, leaving 4 pixels beside each label; the anchors keep this layout on resize.
        labelRt.Left = ClientSize.Width - LabelSizeR;
        textBox.Left = LabelSizeL + 4;
        textBox.Width = labelRt.Left - 4 - textBox.Left;

        textBox.TextChanged += new EventHandler(TextBox_TextChanged);
        textBox.LostFocus += new EventHandler(TextBox_NewFocus);
        textBox.GotFocus += new EventHandler(TextBox_NewFocus);
        labelLt.Click += new EventHandler(Label_Click);
        labelRt.Click += new EventHandler(Label_Click);
    }
    public void SetFocus() {
        textBox.Select();
        if (textBox.SelectionLength != 0) {
            textBox.SelectionLength = 0;
            textBox.SelectionStart = textBox.TextLength;
        }
    }
    public string Error {
        set {
            // A non-null Tag makes TextBox_TextChanged restore the plain label and return early,
            // so error text is neither regrouped nor reported through ValueChanged, though it
            // still invalidates Datum.
            Tag = "";
            textBox.Text = value;
        }
    }
    public bool ReadOnly {
        get { return textBox.ReadOnly; }
        set {
            textBox.ReadOnly = value;
            textBox.BackColor = SystemColors.Window;
        }
    }
    public int Length {
        get {
            var value = Value;
            int C, N, L = value.Length;
            // A suffix after the last colon counts as N characters while the one character before
            // the colon is dropped: "12e:5" gives C = 3, N = 5, L = 3 - 1 + 5 = 7.
            if ((C = value.LastIndexOf(':')) > 0 &&
                 C < L - 1 && Int32.TryParse(value.Substring(C + 1), out N))
                L = C - 1 + N;
            return L;
        }
    }
    public string NameR {
        set { labelRt.Text = value; }
    }
    public string NameL {
        set { labelLt.Text = value; }
    }
    public bool IsEmpty {
        get { return String.IsNullOrEmpty(Value); }
    }
    public bool NoOther {
        get { return String.IsNullOrEmpty(Other); }
    }
    public bool ForCount {
        get { return Length > 0 && Length < 1000; }
    }
    public bool SetCount {
        get { return Length >= 1000; }
    }
    public string Value {
        get { return Common.RemoveSpace(textBox.Text); }
        set { SetValue(value, true); }
    }
    public void Clear(bool other) {
        var Save = Value;
        NameR = Name;
        Value = null;
        if (other)
            Other = null;
        else
            if (NoOther) Other = Save;
    }
    public void SetValue(string text, bool reset) {
        Tag = null;
        var empty = String.IsNullOrEmpty(text);
        // Datum survives only when reset is false and text is non-empty, which is how the
        // BigUnsigned overload keeps the number it has just stored.
        if (reset || empty)
            Datum = BigUnsigned.Invalid;
        SetText(empty ? "" : text);
    }
    public void SetSpace(int space, bool reset) {
        if (this.space != space) {
            this.space = space;
            if (reset)
                SetValue(Value, true);
        }
    }
    public void SetValue(
    BigUnsigned data, uint based, bool shorts) {
        Datum = data;
        SetValue(data.ToString(based, shorts), false);
    }
    /// <summary>
    /// Setting textBox.Text raises TextChanged, which calls SetText again. This flag stops the
    /// reentry.
    /// </summary>
    private bool inSetText;
    private void SetText(string text) {

        if (inSetText)
            return;
        inSetText = true;

        text = Common.RemoveSpace(text);
        int space = this.space, i, l = text.Length;
        var text1 = textBox.Text;

        // fine is true when old and new text agree on having a colon after index 0; only then is
        // the caret position carried over.
        var was = Common.Contains(text1, ' ');
        var now = space != 0;
        int j = text.LastIndexOf(":");
        bool was0 = j > 0;
        bool fine = was0 == (text1.LastIndexOf(":") > 0);
        if (now && l > space) {
            // Groups are counted from the right, inserting from the end so lower indices stay put:
            // "1234567" with space 3 gets spaces at 4, then 1, giving "1 234 567"; with a colon
            // the last group is the suffix plus one character, so "12345e:3" becomes "12 345 e:3".
            int s = was0 ? l - j + 1 : space;

            var sb = new StringBuilder(text, l + l / space + 1);
            for (i = s; i < l; i += space) sb.Insert(l - i, ' ');
            text = sb.ToString().Trim();
        }

        if (text1 != text) {
            textBox.SelectionLength = 0;
            int position = textBox.TextLength - textBox.SelectionStart;

            if (was != now)
                if (fine) {
                    if (was) { // Now no space ... but was
                        // The old group width is recovered by counting the characters after the
                        // first space up to the next one: "1 234 567" gives 3.
                        l = text1.Length;
                        for (i = 0; i < l && space == 0; i++) {
                            if (text1[i] == ' ')
                                while (i < l - 1 && text1[++i] != ' ')
                                    space++;
                        }
                    }
                    if (space != 0) {
                        // position / space estimates how many separators lie between caret and
                        // end; these are removed or added along with the spaces.
                        int count = position / space;
                        if (was)
                            position -= count;
                        else
                            position += count;
                    }
                }

            // This raises TextChanged while inSetText is set, so Datum is kept and the nested
            // SetText call returns at once.
            textBox.Text = text;
            l = text.Length;
            position = l - position;
            // If the colon appeared or vanished, the caret goes to the end instead.
            textBox.SelectionStart = fine ? position < 0 ? 0 : position : l;
        }

        inSetText = false;
    }
    private void TextBox_TextChanged(Object sender, EventArgs ea) {

        // Text typed by the user, not set through SetText, makes the stored number stale.
        if (!inSetText)
            Datum = BigUnsigned.Invalid;

        if (Tag != null) {
            NameL = label;
            return;
        }

        if (space > 0)
            SetText(((TextBox)sender).Text);

        NameL = ForCount ? Length.ToString() : label;
        if (ValueChanged != null)
            ValueChanged(this, null);
    }
    private void Label_Click(Object sender, EventArgs ea) {
        // The swap goes through the Value setter, so Datum becomes invalid.
        if (Common.IsNone) {
            var Save = Value;
            Value = Other;
            Other = Save;
        } else
            if (Common.IsShift &&
                Common.IsControl) {
                Value = "";
                NameR = label;
            } else
                if (LabelClick != null)
                    LabelClick(this, null);
    }
    private void TextBox_NewFocus(Object sender, EventArgs ea) {
        if (FocusChanged != null)
            FocusChanged(this, null);
    }
    /// <summary>
    /// Alternate text, exchanged with Value by Label_Click and filled with the old value by Clear
    /// when empty.
    /// </summary>
    public string Other;
    public BigUnsigned Datum;
    /// <summary>
    /// For text longer than 90 characters the caret is placed at the end after a resize.
    /// </summary>
    protected override void OnSizeChanged(EventArgs ea) {
        base.OnSizeChanged(ea);
        var c = textBox.TextLength;
        if (c > 90)
            textBox.Select(c, 0);
    }
}
