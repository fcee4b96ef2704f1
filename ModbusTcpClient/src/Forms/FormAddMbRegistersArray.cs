/*
 * Dialog that adds a block of Modbus signals to a group. The user picks a kind, a start address
 * and a count. OK runs AddRegisters and then closes, so the group changes only on OK, while Cancel
 * adds nothing. The controls sit in a two-column table, each label followed by its editor.
 */
using System;
using System.Windows.Forms;
using COMMON;

namespace ModbusTcpClient.Forms
{
    /// <summary>
    /// Adds an array of signals of one kind to a group: Count new signals at consecutive addresses
    /// from Start, each named by the group's CreateTagName.
    /// </summary>
    public class FormAddMbRegistersArray : Form
    {
        readonly Mb_Group group;
        readonly ComboBox kind = new ComboBox { Name = "kind", DropDownStyle = ComboBoxStyle.DropDownList };
        readonly NumericUpDown start = new NumericUpDown { Name = "start", Maximum = ushort.MaxValue };
        /// <summary>
        /// Count may be zero, and then OK adds nothing.
        /// </summary>
        readonly NumericUpDown count = new NumericUpDown { Name = "count", Maximum = 999, Value = 1 };

        public FormAddMbRegistersArray(Mb_Group group)
        {
            this.group = group;
            Text = "Массив регистров";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            kind.Items.AddRange(new object[] { "Coil", "Discrete input", "Input register", "Holding register" });
            // Index 3 makes Holding register the default, and the order of these items must match
            // the cases in CreateRegister.
            kind.SelectedIndex = 3;

            Button ok = new Button { Name = "ok", Text = "OK" };
            Button cancel = new Button { Name = "cancel", Text = "Cancel" };
            ok.Click += (s, e) => { AddRegisters(); DialogResult = DialogResult.OK; Close(); };
            cancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            AcceptButton = ok;
            CancelButton = cancel;

            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
            layout.Controls.Add(new Label { Text = "Тип", AutoSize = true });
            layout.Controls.Add(kind);
            layout.Controls.Add(new Label { Text = "Начальный адрес", AutoSize = true });
            layout.Controls.Add(start);
            layout.Controls.Add(new Label { Text = "Количество", AutoSize = true });
            layout.Controls.Add(count);
            layout.Controls.Add(ok);
            layout.Controls.Add(cancel);
            Controls.Add(layout);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        IModbusRegister CreateRegister()
        {
            // Each call returns a new instance, so every address gets its own signal object.
            switch (kind.SelectedIndex)
            {
                case 0: return new MbCoil();
                case 1: return new MbDiscreteInput();
                case 2: return new MbInputRegister();
                default: return new MbHoldingRegister();
            }
        }

        void AddRegisters()
        {
            for (int i = 0; i < count.Value; i++)
            {
                IModbusRegister register = CreateRegister();
                // start.Value + i is a decimal, and converting a decimal above 65535 to ushort
                // throws OverflowException; for example, start 65535 with count 2 throws on the
                // second pass, after the first signal has already been added.
                register.Address = (ushort)(start.Value + i);
                SignalBase signal = (SignalBase)register;
                // The group supplies a new tag name for each signal before the signal is added to
                // it.
                signal.SymbolName = group.CreateTagName();
                group.AddTag(signal);
            }
        }
    }
}
