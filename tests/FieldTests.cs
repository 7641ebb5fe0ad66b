/*
 * Drives single InputText fields and the screen placement helper through the real main window. It
 * covers digit grouping and the length label, moving a borderless form within the working area,
 * the remainder mark after division, and stepping and typing over numbers. All tests except
 * MoveInScreen run inside Ui.Run, which gives each a fresh window and fresh program state.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class FieldTests
{
    [Fact]
    public void LengthCountsPowerDigitsAndGroupsKeepTheSuffix()
    {
        Ui.Run(form =>
        {
            // Index 3 is the first field of the lower set; SetSpace(3, true) groups its digits by
            // three.
            var input = Ui.Inputs(form)[3];
            input.SetSpace(3, true);
            input.Value = "1234567";
            Assert.Equal("1 234 567", input.textBox.Text);
            // Length counts digits only, not the spaces.
            Assert.Equal(7, input.Length);
            input.Value = "12345e:6";
            Assert.Equal("12 345 e:6", input.textBox.Text);
            // 12345e:6 stands for 12345 followed by six zeros, so Length is 5 + 6 = 11, and the
            // left label shows that count.
            Assert.Equal(11, input.Length);
            Assert.Equal("11", input.labelLt.Text);
        });
    }

    [Fact]
    public void MoveInScreenPlacesTheFormAtEdgesCornersAndCentre()
    {
        // A borderless form keeps Bounds equal to its visible 100 by 50 rectangle, so the expected
        // corners follow from the working area alone.
        var form = new Form { FormBorderStyle = FormBorderStyle.None, Bounds = new Rectangle(10, 20, 100, 50) };
        var area = SystemInformation.WorkingArea;
        int right = area.Right - 100, bottom = area.Bottom - 50;
        Common.MoveInScreen(form, ScreenPosition.Top);
        // Each edge move changes one axis only: Top keeps x = 10, and Right then keeps the y it
        // got from Top.
        Assert.Equal(new Point(10, area.Top), form.Location);
        Common.MoveInScreen(form, ScreenPosition.Right);
        Assert.Equal(new Point(right, area.Top), form.Location);
        Common.MoveInScreen(form, ScreenPosition.LeftBottom);
        Assert.Equal(new Point(area.Left, bottom), form.Location);
        Common.MoveInScreen(form, ScreenPosition.Center);
        // Center lands halfway between the left and right positions and between the top and bottom
        // positions.
        Assert.Equal(new Point((area.Left + right) / 2, (area.Top + bottom) / 2), form.Location);
        form.Dispose();
    }

    [Fact]
    public void DivisionMarksTheRemainderOnTheResultLabel()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Operands(form, "100", "7");
            Ui.Click(form, "/");
            // 100 / 7 = 14 remainder 2. The remainder is kept behind the result, with ! on the
            // right label marking it, and a plain click on the left label swaps it into view.
            Assert.Equal("14", inputs[2].Value);
            Assert.Equal("!", inputs[2].labelRt.Text);
            Ui.LabelClick(inputs[2], Keys.None);
            Assert.Equal("2", inputs[2].Value);
            Ui.Enter(inputs[1], "5");
            Ui.Click(form, "/");
            // 100 / 5 divides exactly, and the right label then reads 0 instead of !.
            Assert.Equal("0", inputs[2].labelRt.Text);
        });
    }

    [Fact]
    public void SharedZeroSurvivesArrangementsAndStepping()
    {
        Ui.Run(form =>
        {
            // Arrangements of 5 from 5, then a step of a 0 in the second field, must not change
            // what later results use: 0 + 0 still gives 0 and 2 + 3 gives 5.
            var inputs = Ui.Operands(form, "5", "5");
            Ui.Click(form, "An");
            Ui.Enter(inputs[1], "0");
            Ui.Click(form, "+", Keys.Shift);
            Ui.Operands(form, "0", "0");
            Ui.Click(form, "+");
            Assert.Equal("0", inputs[2].Value);
            Ui.Operands(form, "2", "3");
            Ui.Click(form, "+");
            Assert.Equal("5", inputs[2].Value);
        });
    }

    [Fact]
    public void TypingOverAStepDropsTheStoredNumber()
    {
        Ui.Run(form =>
        {
            var inputs = Ui.Inputs(form);
            Ui.Enter(inputs[0], "25");
            Ui.Click(form, "+", Keys.Shift);
            // Shift with + steps the last entered field, and the lower field follows with 26.
            // Typing a new number afterwards replaces the stepped value, shown grouped by three
            // below.
            Assert.Equal("26", inputs[3].Value);
            Ui.Enter(inputs[0], "123000000");
            Assert.Equal("123 000 000", inputs[3].textBox.Text);
        });
    }
}
