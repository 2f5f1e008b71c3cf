/*
 * Code-behind for the dialog that NMessageBox displays. Each of the three buttons maps to a result
 * according to the button set in NMessageBox.MsgBoxbuttons, and that result is written to
 * NMessageBox.result before the window closes. A class-level Copy command binding puts the message
 * text on the clipboard. The BtnWidth dependency property keeps the first measured button width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Packaging;
using Nokia.PCFramework.UI.Controls;

namespace Nokia.PCFramework.UI.Windows
{
    internal partial class MessageBox : NDialog
    {
        /// <summary>
        /// One CommandBinding is shared by all instances, and every constructor adds its own
        /// handler to it, so CommandHandler checks the target and acts only for its own window.
        /// </summary>
        static CommandBinding binding;

        static MessageBox()
        {
            binding = new CommandBinding(ApplicationCommands.Copy);
        }

        private void CommandHandler(object target, ExecutedRoutedEventArgs e)
        {
            if (target != this)
                return;
            // Passing true keeps the copied text on the clipboard after the application exits.
            Clipboard.SetDataObject(Message.Text, true);
        }

        public MessageBox()
        {
            InitializeComponent();

            binding.Executed += new ExecutedRoutedEventHandler(CommandHandler);
            CommandManager.RegisterClassCommandBinding(typeof(MessageBox), binding);
        }

        /// <summary>
        /// Defaults to NaN, meaning no width is recorded yet; btn_SizeChanged treats NaN as that
        /// signal.
        /// </summary>
        public static DependencyProperty BtnWidthProperty = DependencyProperty.Register("BtnWidth", typeof(double), typeof(MessageBox),
                new PropertyMetadata(Double.NaN));

        public double BtnWidth
        {
            get { return (double)GetValue(BtnWidthProperty); }
            set { SetValue(BtnWidthProperty, value); }
        }

        /// <summary>
        /// Position, not label, decides the result: left gives OK, YES, RETRY or ABORT; middle
        /// gives CANCEL, NO or RETRY; right gives IGNORE or CANCEL. For example, with YESNOCANCEL
        /// the right button gives CANCEL, while with OK it gives NONE. Any unmatched button set
        /// yields NONE, and the result is stored before Close runs.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            NButton btn = (NButton)sender;
            if (btn == this.left_btn)
            {
                if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.OK)
                    NMessageBox.result = NMessageBoxResult.OK;
                else if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.YESNO || NMessageBox.MsgBoxbuttons == NMessageBoxButtons.YESNOCANCEL)
                    NMessageBox.result = NMessageBoxResult.YES;
                else if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.RETRYCANCEL)
                    NMessageBox.result = NMessageBoxResult.RETRY;
                else if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.ABORTRETRYIGNORE)
                    NMessageBox.result = NMessageBoxResult.ABORT;
                else
                    NMessageBox.result = NMessageBoxResult.NONE;
            }
            else if (btn == this.middle_btn)
            {
                if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.OK || NMessageBox.MsgBoxbuttons == NMessageBoxButtons.RETRYCANCEL)
                    NMessageBox.result = NMessageBoxResult.CANCEL;
                else if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.YESNO || NMessageBox.MsgBoxbuttons == NMessageBoxButtons.YESNOCANCEL)
                    NMessageBox.result = NMessageBoxResult.NO;
                else if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.ABORTRETRYIGNORE)
                    NMessageBox.result = NMessageBoxResult.RETRY;
                else
                    NMessageBox.result = NMessageBoxResult.NONE;
            }
            else if (btn == this.right_btn)
            {
                if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.ABORTRETRYIGNORE)
                    NMessageBox.result = NMessageBoxResult.IGNORE;
                else if (NMessageBox.MsgBoxbuttons == NMessageBoxButtons.YESNOCANCEL)
                    NMessageBox.result = NMessageBoxResult.CANCEL;
                else
                    NMessageBox.result = NMessageBoxResult.NONE;
            }
            this.Close();
        }

        /// <summary>
        /// The first SizeChanged that arrives while BtnWidth is still NaN stores that button's
        /// actual width.
        /// </summary>
        private void btn_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = ((NButton)sender).ActualWidth;
            if (Double.IsNaN(this.BtnWidth))
            {
                BtnWidth = width;
            }
            else if (width != this.BtnWidth && ((NButton)sender).Width == Double.NaN)
            {
                BtnWidth = width;
                ((NButton)sender).Width = Double.NaN;
            }
            
        }
    }
}
