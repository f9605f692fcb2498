/*
 * Date editor that keeps its value inside the MinDate to MaxDate range by clamping again after
 * every path that changes it: setting either bound, spinning, up/down clicks, editor value sets
 * and validation.
 */
using System;
using System.ComponentModel;
using C1.Win.C1Input;

namespace PRIRONOR
{
	internal class MTC1DateEdit : C1DateEdit
	{
        DateTime _minDate;
        DateTime _maxDate;

        public DateTime MinDate
        {
            get { return _minDate; }
            set
            {
                _minDate = value;
                ValidateValue();
            }
        }

        public DateTime MaxDate
        {
            get { return _maxDate; }
            set
            {
                _maxDate = value;
                ValidateValue();
            }
        }

        /// <summary>
        /// A null or non-date value, or one before MinDate, becomes MinDate. A value after MaxDate
        /// becomes MaxDate, except that a MaxDate still at DateTime.MinValue means there is no
        /// upper limit.
        /// </summary>
        public void ValidateValue()
        {
            if (Value as DateTime? == null || (DateTime)Value < _minDate)
                Value = _minDate;
            else if ((DateTime)Value > _maxDate && _maxDate > DateTime.MinValue)
                Value = _maxDate;
        }

        public override void SpinUp()
        {
            base.SpinUp();
            ValidateValue();
        }

        public override void SpinDown()
        {
            base.SpinDown();
            ValidateValue();
        }

        protected override void OnUpDownButtonClick(UpDownButtonClickEventArgs e)
        {
            base.OnUpDownButtonClick(e);
            ValidateValue();
        }
        
        public override void C1EditorSetValue(object value)
        {
            base.C1EditorSetValue(value);
            ValidateValue();
        }

        /// <summary>
        /// Clamping is skipped when validation was cancelled.
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            base.OnValidating(e);
            if (!e.Cancel)
                ValidateValue();
        }
    }
}
