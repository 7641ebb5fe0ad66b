/*
 * Test helpers that stand in for a user. Each acts on the window as a click, tick, keystroke or
 * typing would, then runs Application.DoEvents so the program's handlers finish before the test
 * reads the fields. Reset and Field reach MainForm's private statics by reflection. Press writes
 * the X11 keyboard table so that handlers reading the modifier keys see Shift, Control or Alt.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

// Runs each test's window work on a thread of its own, with the program's static state as at a
// fresh start, in a working folder of its own; Press holds modifier keys as the keyboard would.
static class Ui
{
    /// <summary>
    /// Finds members whatever their visibility, static or instance.
    /// </summary>
    const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static void Run(Action<MainForm> test)
    {
        Exception error = null;
        var thread = new Thread(() =>
        {
            try
            {
                // Makes sure Program's static constructor has run before the form is made,
                // whichever test comes first.
                RuntimeHelpers.RunClassConstructor(typeof(Program).TypeHandle);
                // A fresh temp folder as working directory keeps files the program writes, such as
                // its state file, apart between tests.
                var folder = Path.Combine(Path.GetTempPath(), "bn-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                Directory.SetCurrentDirectory(folder);
                Reset();
                var form = new MainForm();
                form.Show();
                Application.DoEvents();
                test(form);
            }
            catch (Exception ex) { error = ex; }
            finally
            {
                // Modifiers are released and every open form disposed even on failure. The list is
                // copied first, because disposing removes forms from OpenForms.
                Press(Keys.None);
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray()) open.Dispose();
            }
        });
        // Windows Forms needs a single-threaded apartment thread.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (error != null) throw new Exception(error.Message, error);
    }

    // The program's static state as at its start; the working folder stays.
    public static void Reset()
    {
        Program.TheForm = null;
        ((ArrayList)Field("forms").GetValue(null)).Clear();
        ((StringCollection)Field("values").GetValue(null)).Clear();
        ((StringCollection)Field("others").GetValue(null)).Clear();
        Field("states").SetValue(null, "DAS");
        Field("inExit").SetValue(null, (byte)0);
        Field("mainMove").SetValue(null, true);
    }

    public static FieldInfo Field(string name)
    {
        // Returns null for a name MainForm lacks, and the caller then fails on GetValue.
        return typeof(MainForm).GetField(name, Any);
    }

    // Sets the modifier keys that Control.ModifierKeys reports under Mono's X11 driver.
    public static void Press(Keys keys)
    {
        var driver = System.Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms");
        var keyboard = driver.GetField("Keyboard", Any).GetValue(null);
        // The table is indexed by virtual-key code: 16, 17 and 18 are the shift, control and menu
        // (Alt) keys, and the high bit 0x80 marks a key as down.
        var table = (byte[])keyboard.GetType().GetField("key_state_table", Any).GetValue(keyboard);
        table[16] = (byte)((keys & Keys.Shift) != 0 ? 0x80 : 0);
        table[17] = (byte)((keys & Keys.Control) != 0 ? 0x80 : 0);
        table[18] = (byte)((keys & Keys.Alt) != 0 ? 0x80 : 0);
    }

    public static InputText[] Inputs(MainForm form)
    {
        // Fields come in the form's control order; the tests take 0 to 2 as the upper set and 3 to
        // 5 as the lower.
        return form.Controls.OfType<InputText>().ToArray();
    }

    public static InputText[] Operands(MainForm form, string a, string b)
    {
        var inputs = Inputs(form);
        // Each operand goes through Enter, so the second field ends up focused.
        Enter(inputs[0], a);
        Enter(inputs[1], b);
        return inputs;
    }

    public static void Click(MainForm form, string name, Keys keys = Keys.None)
    {
        // The modifiers are held only while the click runs, since the handlers read them then, and
        // are released before DoEvents.
        Press(keys);
        ((Button)form.Controls[name]).PerformClick();
        Press(Keys.None);
        Application.DoEvents();
    }

    public static void Check(MainForm form, string name, bool value)
    {
        var control = form.Controls[name];
        if (control is RadioButton) ((RadioButton)control).Checked = value;
        else ((CheckBox)control).Checked = value;
        Application.DoEvents();
    }

    public static void Enter(InputText input, string text)
    {
        // Focus comes first, so the program treats this field as the one being edited before its
        // text changes.
        input.SetFocus();
        input.textBox.Text = text;
        Application.DoEvents();
    }

    public static bool Key(MainForm form, Keys keys)
    {
        // Calls the form's protected ProcessDialogKey, as a key press would reach it, and returns
        // whether the form handled the key.
        var result = (bool)typeof(MainForm).GetMethod("ProcessDialogKey", Any).Invoke(form, new object[] { keys });
        Application.DoEvents();
        return result;
    }

    public static void LabelClick(InputText input, Keys keys)
    {
        Press(keys);
        // Raises Click on the left label through the protected OnClick with the modifiers held. No
        // DoEvents follows, so only what the handler does at once is seen.
        typeof(Control).GetMethod("OnClick", Any).Invoke(input.labelLt, new object[] { EventArgs.Empty });
        Press(Keys.None);
    }
}
