 /*
  * A ProgressBar subclass that reports every assignment to Value through a ValueChanged event
  * carrying the old and new values, and takes its Name from a string supplied by ControlStrings
  * when it is constructed.
  */
 using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TorvoNex.Resources;

namespace TorvoNex.Control
{
    public class ValueChangedEventArgs
    {
        public int OldValue { get; set; }
        public int NewValue { get; set; }

        public ValueChangedEventArgs(int oldValue, int newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    public class ExProgressBar : ProgressBar
    {
        public delegate void OnValueChangeHandler(object sender, ValueChangedEventArgs e);

        public event OnValueChangeHandler ValueChanged;
        private new IContainer components;

        /// <summary>
        /// Hidden keeps the designer from writing Value into generated initialization code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Int32 Value
        {
            get { return base.Value; }
            set
            {
                // The event is raised before the assignment, so handlers still read the old value
                // from base.Value, and it fires even when the new value equals the old one.
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(base.Value, value));
                base.Value = value;
            }
        }

        public ExProgressBar()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = ControlStrings.GetControlName();
            Size = new Size(617, 317);
            ResumeLayout(false);
        }

    }
}
