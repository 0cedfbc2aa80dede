using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Valnenix.MessageBox
{
    /// <summary>
    /// A modal box showing an exception: its symbol, its message and the messages of its inner exceptions, and the
    /// stack trace on request.
    /// </summary>
    /// <remarks>Inside this namespace a bare System means Valnenix.System and MessageBox this namespace.</remarks>
    public class ExceptionMessageBox
    {
        private readonly Exception exception;

        public ExceptionMessageBox(Exception exception)
        {
            this.exception = exception;
            Symbol = ExceptionMessageBoxSymbol.Error;
        }

        public ExceptionMessageBoxSymbol Symbol { get; set; }

        /// <summary>
        /// Shows the box modally and returns when it is closed. A control owner created on another thread shows it
        /// on that thread.
        /// </summary>
        /// <param name="owner">The owner window, or null.</param>
        public ExceptionMessageBoxDialogResult Show(IWin32Window owner)
        {
            Control control = owner as Control;
            if (control != null && control.InvokeRequired)
                return (ExceptionMessageBoxDialogResult)control.Invoke(new Func<IWin32Window, ExceptionMessageBoxDialogResult>(Show), owner);

            using (Form form = CreateForm(owner))
                form.ShowDialog(owner);
            return ExceptionMessageBoxDialogResult.OK;
        }

        private Form CreateForm(IWin32Window owner)
        {
            StringBuilder message = new StringBuilder(exception.Message);
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
                message.AppendLine().AppendLine().Append(inner.Message);

            Form form = new Form();
            form.Text = Application.ProductName;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
            form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.Padding = new Padding(10);

            TableLayoutPanel table = new TableLayoutPanel();
            table.AutoSize = true;
            table.ColumnCount = 2;
            table.RowCount = 3;

            PictureBox picture = new PictureBox();
            picture.Image = GetSymbol().ToBitmap();
            picture.SizeMode = PictureBoxSizeMode.AutoSize;
            picture.Margin = new Padding(0, 0, 10, 0);

            Label label = new Label();
            label.Text = message.ToString();
            label.AutoSize = true;
            label.MaximumSize = new Size(400, 0);

            TextBox details = new TextBox();
            details.Text = exception.ToString();
            details.Multiline = details.ReadOnly = true;
            details.ScrollBars = ScrollBars.Both;
            details.WordWrap = false;
            details.Size = new Size(400, 160);
            details.Visible = false;

            Button buttonDetails = new Button();
            buttonDetails.Text = "Details";
            buttonDetails.AutoSize = true;
            buttonDetails.Click += delegate { details.Visible = !details.Visible; };

            Button buttonOK = new Button();
            buttonOK.Text = "OK";
            buttonOK.AutoSize = true;
            buttonOK.DialogResult = DialogResult.OK;

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.AutoSize = true;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Anchor = AnchorStyles.Right;
            buttons.Controls.Add(buttonOK);
            buttons.Controls.Add(buttonDetails);

            table.Controls.Add(picture, 0, 0);
            table.Controls.Add(label, 1, 0);
            table.Controls.Add(details, 1, 1);
            table.Controls.Add(buttons, 0, 2);
            table.SetColumnSpan(buttons, 2);

            form.Controls.Add(table);
            form.AcceptButton = form.CancelButton = buttonOK;
            return form;
        }

        private Icon GetSymbol()
        {
            switch (Symbol)
            {
                case ExceptionMessageBoxSymbol.Warning:
                    return SystemIcons.Warning;
                case ExceptionMessageBoxSymbol.Information:
                    return SystemIcons.Information;
                default:
                    return SystemIcons.Error;
            }
        }
    }
}
