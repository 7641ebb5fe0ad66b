/*
 * Exercises the whole calculator window end to end. It covers the controls, the operation buttons
 * and their Shift, Control and Alt variants, conversion into the lower fields, and the second set
 * of fields. It also covers swapping, clearing, label clicks, keyboard shortcuts, extra windows,
 * the saved state file, the help files and the Russian texts. Each test acts through Ui helpers,
 * then reads field values, labels or window positions. Fields 0 to 2 hold the two operands and the
 * result, and fields 3 to 5 show them again below in the chosen base.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class JobTests
{
    [Fact]
    public void StartBuildsTheMainWindow()
    {
        Ui.Run(form =>
        {
            // Six fields; each button, radio button and check box is found by its text name among
            // the form's controls.
            Assert.Equal(6, Ui.Inputs(form).Length);
            foreach (var name in "+ − × / % ** << >> Pn An Cn <-> Fill Clear Exit".Split(' '))
                Assert.IsType<Button>(form.Controls[name]);
            foreach (var name in "Hex Dec Oct Bin".Split(' '))
                Assert.IsType<RadioButton>(form.Controls[name]);
            foreach (var name in "Auto Spaces 2-nd Calc e:N".Split(' '))
                Assert.IsType<CheckBox>(form.Controls[name]);
            Assert.NotNull(form.Icon);
        });
    }

    [Fact]
    public void ArithmeticAddsLongNumbers()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "123456789012345678901234567890", "987654321");
            Ui.Click(form, "+");
            // Digits beyond 64 bits add exactly, and field 5 shows the same sum grouped by three
            // under the start settings.
            Assert.Equal("123456789012345678902222222211", inputs[2].Value);
            Assert.Equal("123 456 789 012 345 678 902 222 222 211", inputs[5].textBox.Text);
        });
    }

    [Fact]
    public void PowerAndShiftsKeepTheShiftedOutBits()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "2", "100");
            Ui.Click(form, "**");
            // 2 ** 100 = 1267650600228229401496703205376, and below it 3 << 64 = 3·2^64.
            Assert.Equal("1267650600228229401496703205376", inputs[2].Value);
            Ui.Operands(form, "3", "64");
            Ui.Click(form, "<<");
            Assert.Equal("55340232221128654848", inputs[2].Value);
            Ui.Operands(form, "1267650600228229401496703205379", "100");
            Ui.Click(form, ">>");
            // (2^100 + 3) >> 100 = 1. The shifted-out 3 is kept as the field's stored number, and
            // the ! label marks it.
            Assert.Equal("1", inputs[2].Value);
            Assert.Equal("3", inputs[2].Other);
            Assert.Equal("!", inputs[2].labelRt.Text);
        });
    }

    [Fact]
    public void CombinatoricsCountsPermutationsArrangementsCombinations()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "20", "");
            Ui.Click(form, "Pn");
            // Pn with an empty second field gives 20! = 2432902008176640000.
            Assert.Equal("2432902008176640000", inputs[2].Value);
            Ui.Operands(form, "25", "7");
            Ui.Click(form, "An");
            // An for 25 and 7 is 25·24·…·19 = 2422728000. Cn divides that by 7! = 5040, giving
            // 480700.
            Assert.Equal("2422728000", inputs[2].Value);
            Ui.Click(form, "Cn");
            Assert.Equal("480700", inputs[2].Value);
        });
    }

    [Fact]
    public void StepChangesTheFocusedFieldByOne()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "7", "25");
            Ui.Click(form, "+", Keys.Shift);
            // Shift turns each operation button into a step on the last field typed into. + adds
            // one (25 → 26), << doubles (52), >> halves (26) and − subtracts one (25), while the
            // first field stays 7.
            Assert.Equal("26", inputs[1].Value);
            Ui.Click(form, "<<", Keys.Shift);
            Assert.Equal("52", inputs[1].Value);
            Ui.Click(form, ">>", Keys.Shift);
            Ui.Click(form, "−", Keys.Shift);
            Assert.Equal("25", inputs[1].Value);
            Assert.Equal("7", inputs[0].Value);
        });
    }

    [Fact]
    public void ConversionFillsTheLowerFieldsInTheChosenBase()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "4294967295", "10");
            Ui.Check(form, "Hex", true);
            // 4294967295 is FFFFFFFF, shown in groups of four in hex, and the 10 below becomes A.
            Assert.Equal("FFFF FFFF", inputs[3].textBox.Text);
            Assert.Equal("A", inputs[4].Value);
            Ui.Check(form, "Spaces", false);
            Assert.Equal("FFFFFFFF", inputs[3].textBox.Text);
            Ui.Check(form, "Auto", false);
            Ui.Check(form, "Dec", true);
            Ui.Check(form, "e:N", true);
            // After Dec and e:N the fourth field reads 4294967295, which has no trailing zeros to
            // write as a power.
            Assert.Equal("4294967295", inputs[3].Value);
            Ui.Operands(form, "123000000", "7e:3");
            // Shift with Fill brings only 7e:3 down, as 7000 in the fifth field, and leaves the
            // fourth alone. Plain Fill then converts the first field: with e:N on, 123000000 is
            // written 123e:6 while the length label still counts 9 digits.
            Ui.Click(form, "Fill", Keys.Shift);
            Assert.Equal("7000", inputs[4].Value);
            Assert.Equal("4294967295", inputs[3].Value);
            Ui.Click(form, "Fill");
            Assert.Equal("123e:6", inputs[3].Value);
            Assert.Equal("9", inputs[3].labelLt.Text);
        });
    }

    [Fact]
    public void SecondSetDrivesTheTopFieldsAndCalculations()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Inputs(form);
            Ui.Check(form, "Hex", true);
            Ui.Check(form, "2-nd", true);
            // With 2-nd on, typing hex FF and 1 into the lower fields drives the top ones, so
            // field 0 reads 255. + then gives 256, shown as 100 in hex below.
            Ui.Enter(inputs[3], "FF");
            Ui.Enter(inputs[4], "1");
            Assert.Equal("255", inputs[0].Value);
            Ui.Click(form, "+");
            Assert.Equal("100", inputs[5].Value);
            Assert.Equal("256", inputs[2].Value);
            Ui.Check(form, "2-nd", false);
            Ui.Check(form, "Calc", true);
            Ui.Operands(form, "6", "7");
            // With Calc on and 2-nd off, operands typed above still compute: 6 × 7 = 42. After
            // Shift with ×, the test expects FF in field 5, and switching to Dec rewrites field 3
            // as 255.
            Ui.Click(form, "×");
            Assert.Equal("42", inputs[2].Value);
            Ui.Click(form, "×", Keys.Shift);
            Assert.Equal("FF", inputs[5].Value);
            Ui.Check(form, "Dec", true);
            Assert.Equal("255", inputs[3].Value);
        });
    }

    [Fact]
    public void SwapRotatesTheFields()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "1", "2");
            // With two operands and an empty result, <-> swaps them. Once the result holds 3,
            // plain <-> rotates the three fields left (2 1 3 → 1 3 2) and Alt rotates them back.
            // Control and then Shift leave 3 in all three.
            Ui.Click(form, "<->");
            Assert.Equal("2 1", inputs[0].Value + " " + inputs[1].Value);
            Ui.Click(form, "+");
            Ui.Click(form, "<->");
            Assert.Equal("1 3 2", inputs[0].Value + " " + inputs[1].Value + " " + inputs[2].Value);
            Ui.Click(form, "<->", Keys.Alt);
            Assert.Equal("2 1 3", inputs[0].Value + " " + inputs[1].Value + " " + inputs[2].Value);
            Ui.Click(form, "<->", Keys.Control);
            Ui.Click(form, "<->", Keys.Shift);
            Assert.Equal("3 3 3", inputs[0].Value + " " + inputs[1].Value + " " + inputs[2].Value);
        });
    }

    [Fact]
    public void ClearKeepsTheClearedValueAsStored()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "5", "6");
            // Control with Clear empties only the second field and keeps its 6 as the stored
            // number. Plain Clear empties every field and stores each old value, so field 0 keeps
            // 5.
            Ui.Click(form, "Clear", Keys.Control);
            Assert.Equal("5 6 - ", inputs[0].Value + " " + inputs[1].Other + " - " + inputs[1].Value);
            Ui.Click(form, "Clear");
            Assert.True(inputs.All(i => i.IsEmpty));
            Assert.Equal("5", inputs[0].Other);
            Ui.Enter(inputs[0], "8");
            // Escape empties the field just typed into; Shift with Clear drops every stored number
            // as well.
            Ui.Key(form, Keys.Escape);
            Assert.Equal("", inputs[0].Value);
            Ui.Click(form, "Clear", Keys.Shift);
            Assert.True(inputs.All(i => i.NoOther));
        });
    }

    [Fact]
    public void FieldLabelsSwapCopyPasteAndEmpty()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "12", "");
            // A plain click on the left label swaps value and stored number (12 ↔ 34). Control
            // copies 34, Shift on the second field pastes it there, and Control with Shift empties
            // the field.
            inputs[0].Other = "34";
            Ui.LabelClick(inputs[0], Keys.None);
            Assert.Equal("34", inputs[0].Value);
            Assert.Equal("12", inputs[0].Other);
            Ui.LabelClick(inputs[0], Keys.Control);
            Ui.LabelClick(inputs[1], Keys.Shift);
            Assert.Equal("34", inputs[1].Value);
            Ui.LabelClick(inputs[1], Keys.Control | Keys.Shift);
            Assert.True(inputs[1].IsEmpty);
        });
    }

    [Fact]
    public void KeysPickBasesTogglesOptionsRunOperationsAndMoveTheWindow()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "9", "4");
            // Alt with O picks octal and Alt with A turns Auto off. Control with − gives 9 − 4 =
            // 5, and Control with period gives 0, as 9 >> 4 does. Control with F fills, and 9 in
            // octal is 11.
            Ui.Key(form, Keys.Alt | Keys.O);
            Assert.True(((RadioButton)form.Controls["Oct"]).Checked);
            Ui.Key(form, Keys.Alt | Keys.A);
            Assert.False(((CheckBox)form.Controls["Auto"]).Checked);
            Ui.Key(form, Keys.Control | Keys.Subtract);
            Assert.Equal("5", inputs[2].Value);
            Ui.Key(form, Keys.Control | Keys.OemPeriod);
            Assert.Equal("0", inputs[2].Value);
            Ui.Key(form, Keys.Control | Keys.F);
            Assert.Equal("11", inputs[3].Value);
            // Control, Alt and Home move the window to the top left of its allowed area; NumPad3
            // moves it to the bottom right.
            Ui.Key(form, Keys.Control | Keys.Alt | Keys.Home);
            var area = Common.InBounds(form, SystemInformation.WorkingArea, false);
            Assert.Equal(area.Location, form.Location);
            Ui.Key(form, Keys.Control | Keys.Alt | Keys.NumPad3);
            Assert.Equal(area.Right, form.Right);
            Assert.Equal(area.Bottom, form.Bottom);
        });
    }

    [Fact]
    public void WindowsOpenDockedAndHideOnClose()
    {
        Ui.Run(form =>
        {
            // Alt with Exit opens a second window at the same left edge, placed just below the
            // main one.
            Ui.Click(form, "Exit", Keys.Alt);
            var extra = Application.OpenForms.Cast<Form>().Single(f => f != form);
            Assert.True(extra.Visible);
            Assert.Equal(form.Left, extra.Left);
            Assert.Equal(Common.InBounds(form, form.Bounds, true).Bottom, extra.Top);
            // Closing that window only hides it, and Control with N shows the same one again; Exit
            // on it hides it too.
            extra.Close();
            Assert.False(extra.Visible);
            Ui.Key(form, Keys.Control | Keys.N);
            Assert.True(extra.Visible);
            Ui.Click((MainForm)extra, "Exit");
            Assert.False(extra.Visible);
            // With Shift held the close goes through, so Control with O later gives a different,
            // new window.
            Ui.Press(Keys.Shift);
            extra.Close();
            Ui.Press(Keys.None);
            Ui.Key(form, Keys.Control | Keys.O);
            var third = Application.OpenForms.Cast<Form>().Last();
            Assert.NotSame(extra, third);
            Assert.True(third.Visible);
        });
    }

    [Fact]
    public void PersistenceRestoresValuesStatesAndExtraWindows()
    {
        Ui.Run(form =>
        {
            // Exit on the main window writes BN_States.txt in the test's own folder; its second
            // line holds B once binary is chosen.
            Ui.Operands(form, "11", "22");
            Ui.Check(form, "Bin", true);
            Ui.Key(form, Keys.Control | Keys.N);
            var extra = (MainForm)Application.OpenForms.Cast<Form>().Single(f => f != form);
            Ui.Enter(Ui.Inputs(extra)[1], "33");
            Ui.Inputs(extra)[1].Other = "44";
            Ui.Click(form, "Exit");
            Assert.True(File.Exists("BN_States.txt"));
            Assert.Contains("B", File.ReadAllLines("BN_States.txt")[1]);
            // Reset wipes the statics but keeps the folder. A new MainForm then restores 11, its
            // binary 1011 below and the Bin choice, and Control with N restores the extra window's
            // 33 and stored 44.
            Ui.Reset();
            var next = new MainForm();
            next.Show();
            Assert.Equal("11", Ui.Inputs(next)[0].Value);
            Assert.Equal("1011", Ui.Inputs(next)[3].Value);
            Assert.True(((RadioButton)next.Controls["Bin"]).Checked);
            Ui.Key(next, Keys.Control | Keys.N);
            var again = Application.OpenForms.Cast<MainForm>().Last();
            Assert.Equal("33", Ui.Inputs(again)[1].Value);
            Assert.Equal("44", Ui.Inputs(again)[1].Other);
        });
    }

    [Fact]
    public void HelpFilesLieBesideTheExe()
    {
        // Both help texts must sit next to the program's assembly.
        var folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
        Assert.True(File.Exists(Path.Combine(folder, "BigNumbers (ENG).txt")));
        Assert.True(File.Exists(Path.Combine(folder, "BigNumbers (RUS).txt")));
    }

    [Fact]
    public void RussianTextsInAnAppDomainOfTheirOwn()
    {
        // A separate application domain keeps the Russian culture, and any statics it sets, away
        // from the other tests. Strings come back through SetData and GetData, because the form
        // itself stays in that domain.
        var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(JobTests).Assembly.Location) };
        var domain = AppDomain.CreateDomain("ru", null, setup);
        try
        {
            domain.DoCallBack(RussianTitle);
            Assert.Equal(Russian.theText, domain.GetData("title"));
            // The title and the + button's tip must match the first Russian texts; the tip is
            // compared without outer spaces.
            Assert.Equal(Russian.oprTips[0], ((string)domain.GetData("tip")).Trim());
        }
        finally { AppDomain.Unload(domain); }
    }

    static void RussianTitle()
    {
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
        Ui.Run(form =>
        {
            AppDomain.CurrentDomain.SetData("title", form.Text);
            // The tool tip is a private field of MainForm, so it is read by reflection.
            var tips = (ToolTip)typeof(MainForm).GetField("toolTip", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
            AppDomain.CurrentDomain.SetData("tip", tips.GetToolTip(form.Controls["+"]));
        });
    }

    [Fact]
    public void ErrorsShowTheMessageAndTheProgramGoesOn()
    {
        Ui.Run(form =>
        {
            // 2147483648 is one past int.MaxValue, and its 32-bit pattern equals int.MinValue. The
            // expected text is the message Shl throws for that count, and the next + still gives 2
            // + 3 = 5.
            var inputs = Ui.Operands(form, "18446744073709551616", "2147483648");
            Ui.Click(form, "<<");
            var error = Record.Exception(() => BigUnsigned.Shl(BigUnsigned.Parse(inputs[0].Value, 10), int.MinValue));
            Assert.Equal(error.Message, inputs[2].textBox.Text);
            Ui.Operands(form, "2", "3");
            Ui.Click(form, "+");
            Assert.Equal("5", inputs[2].Value);
        });
    }
}
