using System;
using System.Drawing;
using System.Windows.Forms;
using TorvoNex.Control;

// Example: an ExProgressBar on a form; "Step" raises its Value and the label shows ValueChanged's old and new values.
static class Program
{
    [STAThread]
    static void Main()
    {
        var form = new Form { Text = "ExProgressBar example", ClientSize = new Size(420, 110) };
        var bar = new ExProgressBar { Location = new Point(10, 10), Size = new Size(400, 24), Maximum = 100 };
        var label = new Label { Location = new Point(10, 75), AutoSize = true, Text = "Value: 0" };
        var step = new Button { Text = "Step", Location = new Point(10, 42) };
        bar.ValueChanged += (_, e) => label.Text = $"ValueChanged: {e.OldValue} -> {e.NewValue}";
        step.Click += (_, _) => bar.Value = (bar.Value + 10) % (bar.Maximum + 10);
        form.Controls.AddRange(new System.Windows.Forms.Control[] { bar, step, label });
        Application.Run(form);
    }
}
