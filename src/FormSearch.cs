/*
 * Collects one search choice into a SearchFilter that the caller reads after ShowDialog returns
 * OK; FormMain passes it to ApplyFilter. The three radio buttons share one parent table, so
 * checking one clears the others, and OK copies every control's state whichever mode is chosen,
 * leaving DbLib.Filter to decide which fields count.
 */
using System;
using System.Windows.Forms;

namespace Plotter
{
    /// <summary>
    /// search dialog; OK fills _searchFilter
    /// </summary>
    public class FormSearch : Form
    {
        internal SearchFilter _searchFilter = new SearchFilter();
        internal RadioButton _all = new RadioButton { Text = "All", Checked = true };
        internal RadioButton _dateTime = new RadioButton { Text = "Date/time" };
        internal CheckBox _from = new CheckBox { Text = "From" };
        internal CheckBox _to = new CheckBox { Text = "To" };
        /// <summary>
        /// The custom format shows seconds, so a bound can be set to the exact second of a reading.
        /// </summary>
        internal DateTimePicker _fromPicker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy/MM/dd HH:mm:ss" };
        internal DateTimePicker _toPicker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy/MM/dd HH:mm:ss" };
        /// <summary>
        /// Only the date is shown, yet Value also carries a time of day; the whole-day filter still
        /// matches every reading of that day (TableTests sets _Date to noon and gets both readings
        /// of the 13th).
        /// </summary>
        internal DateTimePicker _datePicker = new DateTimePicker { Format = DateTimePickerFormat.Short };
        internal RadioButton _value = new RadioButton { Text = "Value" };
        /// <summary>
        /// Minimum stays at its default of 0, so the threshold runs from 0 to 100000 in steps of
        /// 0.0001.
        /// </summary>
        internal NumericUpDown _threshold = new NumericUpDown { DecimalPlaces = 4, Maximum = 100000 };

        /// <summary>
        /// All; or Date/time, from and to or a whole day; or Value, a threshold
        /// </summary>
        public FormSearch()
        {
            Text = "Search";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AutoSize = true;
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += ButtonOK_Click;
            // With two columns the table fills row by row, so the empty labels sit beside All and
            // Date/time and keep each picker beside its check box.
            table.Controls.AddRange(new Control[] { _all, new Label(), _dateTime, new Label(), _from, _fromPicker, _to, _toPicker,
                                                    new Label { Text = "Day", AutoSize = true }, _datePicker, _value, _threshold, ok, cancel });
            // Enter presses OK; the tests also drive the dialog through AcceptButton.PerformClick.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
        }

        /// <summary>
        /// fill _searchFilter from the choices
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // All unchecked with Date/time unchecked means the Value radio is on, which
            // SearchFilter reads as a value filter.
            _searchFilter._IsAll = _all.Checked;
            _searchFilter._IsDateTime = _dateTime.Checked;
            _searchFilter._IsFrom = _from.Checked;
            _searchFilter._FromDateTime = _fromPicker.Value;
            _searchFilter._IsTo = _to.Checked;
            _searchFilter._ToDateTime = _toPicker.Value;
            _searchFilter._Date = _datePicker.Value;
            _searchFilter._Value = (double)_threshold.Value;
        }
    }
}
