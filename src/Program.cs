/*
 * Sets up process-wide state before the main form runs: the static constructor records font size
 * and Windows version flags, picks control styles in Common when visual styles are active, makes
 * the executable's folder the current directory, and stores that folder under a per-user registry
 * key when it lies on an unlabelled fixed drive. It also registers the exception handlers, and
 * Main then runs a new MainForm.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.Win32;

internal static class Program {

    public static readonly bool PrevWindows;
    public static readonly bool NextWindows;
    public static readonly bool LargeFonts;
    public static MainForm TheForm;

    static Program() {

        // A default font taller than 13 pixels counts as large fonts; InputText sizes its labels
        // from this.
        LargeFonts = Control.DefaultFont.Height > 13;

        var WindowsVersion = Environment.OSVersion.Version;
        var Windows = WindowsVersion.Major;

        Application.EnableVisualStyles();
        var Styled = Application.RenderWithVisualStyles;

        // True from version 6.2 on: any major version above 6, or 6 with minor version 2 or more.
        NextWindows = Windows > 6 || Windows == 6 && WindowsVersion.Minor >= 2;
        PrevWindows = Windows <= 5 || !Styled;

        if (Windows >= 5)
            if (Styled) {
                Common.CheckStyle = FlatStyle.Standard;
                Common.ButtonStyle = FlatStyle.System;
                Common.TextBoxStyle = BorderStyle.Fixed3D;
            }

        var Folder = Path.GetDirectoryName(Application.ExecutablePath);
        // A network share (UNC path) has no drive letter, so DriveInfo would throw.
        var Drive = Folder.StartsWith(@"\\") ? null : new DriveInfo(Folder);
        Directory.SetCurrentDirectory(Folder);

        if (Drive != null && Drive.DriveType == DriveType.Fixed && String.IsNullOrEmpty(Drive.VolumeLabel)) {
            var Key = Registry.CurrentUser.CreateSubKey(@"Software\Example Software\Big Numbers");
            Key.SetValue(null, Folder);
            Key.Close();
        }

        Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomain_UnhandledException);
    }
    [STAThread]
    public static void Main() {
        Application.Run(new MainForm());
    }
    /// <summary>
    /// Having any handler attached keeps Windows Forms from showing its default exception dialog,
    /// so exceptions on the UI thread are dropped here.
    /// </summary>
    private static void Application_ThreadException(Object sender, ThreadExceptionEventArgs ea) {
    }
    private static void AppDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs ea) {
        if (ea.IsTerminating || (ea.ExceptionObject is OutOfMemoryException))
            TheForm.Exit();
    }
}
