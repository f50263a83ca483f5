/*
 * Main turns the launch link into the CommandLineParser fields, prepares Localization from its LC
 * and CC values, builds a fixed-size dialog with a label, a marquee bar and a Cancel button, and
 * then runs the message loop. Parse has to come first, because Initialize reads the values Parse
 * sets. Detection starts from the Shown event. Every way of closing the dialog goes through
 * FormClosing, which calls DeviceDetection.Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HPWPD.Utils;

namespace HPWPD
{
    static class Program
    {
        /// <summary>
        /// Shows the progress window in the user's language and runs the device detection, which
        /// ends the process, once the window is shown. Closing the window cancels the session.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // When the link has no LC or CC, Initialize receives empty strings, not null.
            CommandLineParser.Parse(args);
            Localization.Instance.Initialize(CommandLineParser.LC, CommandLineParser.CC);
            Application.EnableVisualStyles();
            Form window = new Form
            {
                Text = Localization.Instance.GetTranslationFromKey("Title"),
                ClientSize = new Size(380, 120),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                StartPosition = FormStartPosition.CenterScreen
            };
            Label label = new Label { Text = Localization.Instance.GetTranslationFromKey("Detecting"), Bounds = new Rectangle(16, 16, 348, 20) };
            ProgressBar progress = new ProgressBar { Style = ProgressBarStyle.Marquee, Bounds = new Rectangle(16, 44, 348, 20) };
            Button cancel = new Button { Text = Localization.Instance.GetTranslationFromKey("Cancel"), Bounds = new Rectangle(284, 80, 80, 28) };
            // The button only closes the window, so the cancel work is left to the single
            // FormClosing handler.
            cancel.Click += (sender, e) => window.Close();
            window.Controls.AddRange(new Control[] { label, progress, cancel });
            // Pressing Esc clicks this button, so Esc follows the same close-and-cancel path.
            window.CancelButton = cancel;
            // This call comes after every control has been added to the window.
            Localization.Instance.SetRTLMode(window);
            // Shown is raised only the first time the window is displayed, so one run of the
            // dialog starts one detection.
            window.Shown += async (sender, e) => await DeviceDetection.Detect();
            // FormClosing is also raised by the title-bar close box, not only by Cancel and Esc.
            window.FormClosing += (sender, e) => DeviceDetection.Cancel();
            Application.Run(window);
        }
    }
}
