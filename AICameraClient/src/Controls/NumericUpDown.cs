using System;
using System.Globalization;
using System.Windows;

namespace AICameraClient.Controls
{
    /// <summary>
    /// A type-specific instance of generic class AbstractBaseUpDown to decribe Int types
    /// </summary>
    public class NumericUpDown : AbstractBaseUpDown<int>
    {
        #region Static Fields

        /// <summary>
        /// DependencyProperty for <see cref="StepSize" /> property.
        /// </summary>
        protected static readonly DependencyProperty StepSizeProperty;

        /// <summary>
        /// DependencyProperty for <see cref="LargeStepSize" /> property.
        /// </summary>
        protected static readonly DependencyProperty LargeStepSizeProperty;

        #endregion

        #region Constructors

        /// <summary>
        /// Static constructor for NumericUpDown
        /// to override default Metadata
        /// </summary>
        static NumericUpDown()
        {
            // Set up StepSizeProperty
            StepSizeProperty = DependencyProperty.Register(
                "StepSize",
                typeof(int),
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(1),
                IsValidStepSizeReading);

            // Both step sizes share one validate callback. Zero or a negative value is rejected by
            // the property system with an ArgumentException instead of being stored.
            LargeStepSizeProperty = DependencyProperty.Register(
                "LargeStepSize",
                typeof(int),
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(10),
                IsValidStepSizeReading);

            // Set up default styles
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(typeof(NumericUpDown)));

            // Override the max & min value of the base class
            MaxValueProperty.OverrideMetadata(typeof(NumericUpDown), new PropertyMetadata(Int32.MaxValue));
            // Defaults span the whole int range. CoerceValue widens these bounds when a Value
            // outside them is set.
            MinValueProperty.OverrideMetadata(typeof(NumericUpDown), new PropertyMetadata(Int32.MinValue));
        }

        #endregion

        #region Properties

        #region StepSize

        /// <summary>
        /// Value added or substracted when the IncreaseCommand or DecreaseCommand are executed.
        /// Must be bigger than 0. Defaults to 1.
        /// </summary>
        public override int StepSize
        {
            get
            {
                return (int)GetValue(StepSizeProperty);
            }
            set
            {
                SetValue(StepSizeProperty, value);
            }
        }

        #endregion

        #region LargeStepSize

        /// <summary>
        /// Gets or sets the larger delta value of the control.
        /// Must be bigger than 0. Defaults to 10.
        /// </summary>
        public override int LargeStepSize
        {
            get
            {
                return (int)GetValue(LargeStepSizeProperty);
            }
            set
            {
                SetValue(LargeStepSizeProperty, value);
            }
        }

        #endregion
        #endregion

        #region Methods

        #region Uitility Methods
        /// <summary>
        ///  Return ture if the control can increase. It limits the command's availability. 
        /// </summary>
        protected override bool CanIncreaseCommand()
        {
            return this.Value < this.MaxValue;
        }

        /// <summary>
        /// Return true if the control can decrease. It limits the command's availability. 
        /// </summary>
        protected override bool CanDecreaseCommand()
        {
            return this.Value > this.MinValue;
        }

        /// <summary>
        /// Increase the Value. It instantly reflects the current state of the control through the display
        /// </summary>
        protected override void OnIncrease()
        {
            //
            // Try StepSize
            if ((long)this.Value + this.StepSize <= this.MaxValue)
            {
                // A full step fits. Otherwise the value snaps to MaxValue; for example, Value 95,
                // step 10, max 100 gives 100.
                this.Value += this.StepSize;

                // No More Action
                return;
            }

            //
            // Try MaxValue
            if (this.Value != this.MaxValue)
            {
                this.Value = this.MaxValue;
            }

            if (this.Value > this.MaxValue)
            {
                this.Value = this.MaxValue;
            }

        }

        /// <summary>
        /// Decrease the value by amount determined by <see cref="AbstractBaseUpDown{T}.StepSize"/> property. 
        /// It instantly reflects the state of current control through the display
        /// </summary>
        protected override void OnDecrease()
        {
            //
            // Try StepSize
            if ((long)this.Value - this.StepSize > this.MinValue)
            {
                // Strictly greater, so a step landing exactly on MinValue goes through the snap
                // below, with the same result. For example, Value 5, step 10, min 0 gives 0.
                this.Value -= this.StepSize;

                // No More Action
                return;
            }

            //
            // Try MinValue
            if (this.Value != this.MinValue)
            {
                this.Value = this.MinValue;
            }

            if (this.Value < this.MinValue)
            {
                this.Value = this.MinValue;
            }
        }

        /// <summary>
        /// Increments value by given step, limited by the maximum value.
        /// </summary>
        /// <param name="stepValue">increment step value</param>
        /// <returns>return false if the action has no effect to the current value</returns>
        protected override bool OnIncrement(int stepValue)
        {
            try
            {
                // Already at the limit, so report no effect and leave Value untouched.
                if (this.Value == this.MaxValue)
                {
                    return false;
                }

                // Checked so a sum beyond the int range throws and is clamped below instead of
                // wrapping to a negative number.
                var tempValue = checked(this.Value + stepValue);
                if (tempValue >= this.MaxValue)
                {
                    this.Value = this.MaxValue;
                    return true;
                }

                // A result below MinValue, possible with a negative step, leaves Value unchanged.
                if (tempValue >= this.MinValue)
                {
                    this.Value = tempValue;
                }

                return true;
            }
            catch (OverflowException)
            {
                // Overflow exeption indicates tempValue is bigger than int.Max;
                this.Value = this.MaxValue; // this.Value + StepSize - int.Max > 0, thereby bigger than MaxValue 
                return true;
            }
            catch
            {
                // Any other failure, for example from coercion inside the setter, is reported as
                // no effect.
                return false;
            }
        }

        /// <summary>
        /// Decrements value by given step, limited by the minimum value.
        /// </summary>
        /// <param name="stepValue">decrement step value</param>
        /// <returns>return false if the action has no effect to the current value</returns>
        protected override bool OnDecrement(int stepValue)
        {
            try
            {
                if (this.Value == this.MinValue)
                {
                    return false;
                }

                // Checked so a difference beyond the int range throws and is clamped below instead
                // of wrapping.
                var tempValue = checked(this.Value - stepValue);
                if (tempValue <= this.MinValue)
                {
                    this.Value = this.MinValue;
                    return true;
                }

                if (tempValue <= this.MaxValue)
                {
                    this.Value = tempValue;
                }

                return true;
            }
            catch (OverflowException)
            {
                this.Value = this.MinValue; // this.Value - StepSize + int.Max < 0
                return true;
            }
            catch
            {
                // Any other failure is reported as no effect.
                return false;
            }
        }
        #endregion

        #region Coerce Methods
        /// <summary>
        /// Widens the range of the control so that it holds the new AbstractBaseUpDown.Value
        /// Callback for DependencyProperty's Coerce Method
        /// </summary>
        /// <returns>Coerced Value</returns>
        protected override int CoerceValue(int newValue)
        {
            // An out-of-range Value widens the range instead of being clamped. For example,
            // setting 150 with MaxValue 100 makes MaxValue 150. Setting these properties re-enters
            // their coercion, and the inequality guards keep that from doing repeated work.
            if (newValue != this.Value)
            {
                if (this.MinValue > newValue)
                {
                    this.MinValue = newValue;
                }

                if (this.MaxValue < newValue)
                {
                    this.MaxValue = newValue;
                }
            }

            return newValue;
        }

        /// <summary>
        /// Enforce minimum value of the control
        /// </summary>
        protected override int CoerceMinValue(int newValue)
        {
            // Raising the minimum drags Value and MaxValue up with it, so Min <= Value <= Max
            // holds. For example, MinValue 50 with Value 20 and MaxValue 40 makes both 50.
            if (this.MinValue != newValue)
            {
                if (this.Value < newValue)
                {
                    this.Value = newValue;
                }

                if (this.MaxValue < newValue)
                {
                    this.MaxValue = newValue;
                }
            }

            return newValue;
        }

        /// <summary>
        /// Coerce the maximum value of the control
        /// </summary>
        protected override int CoerceMaxValue(int newValue)
        {
            // Lowering the maximum pushes MinValue and Value down with it. For example, MaxValue
            // 10 with MinValue 20 and Value 30 makes both 10.
            if (this.MaxValue != newValue)
            {
                if (this.MinValue > newValue)
                {
                    this.MinValue = newValue;
                }

                if (this.Value > newValue)
                {
                    this.Value = newValue;
                }
            }

            return newValue;
        }
        #endregion

        #region Parser Method
        /// <summary>
        /// Verifies if the text keyed in the control's textbox or passed by any other means, is parsable into int value 
        /// </summary>
        /// <param name="text">verifying string</param>
        /// <param name="tempValue">parsing result, set whenever the text can be parsed</param>
        /// <returns>true if the text can be parsed and lies within range</returns>
        protected override bool VerifyText(string text, ref int tempValue)
        {
            int tryParsedNumber;

            // Accepted formats follow NumberStyle and the current user culture, so group and sign
            // symbols depend on the machine's locale.
            if (Int32.TryParse(text, this.NumberStyle, CultureInfo.CurrentCulture, out tryParsedNumber))
            {
                // Set even when out of range, so the caller can see the parsed number although
                // false is returned.
                tempValue = tryParsedNumber;

                if (tryParsedNumber > this.MaxValue || tryParsedNumber < this.MinValue)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Try parse text into integer 
        /// </summary>
        /// <param name="text">parsing text</param>
        /// <param name="number">parsing result</param>
        /// <returns>true if the text can be parsed</returns>
        protected override bool ParseText(string text, out int number)
        {
            // Unlike VerifyText, this does not check MinValue or MaxValue.
            return Int32.TryParse(text, this.NumberStyle, CultureInfo.CurrentCulture, out number);
        }
        #endregion

        #region Verify Method
        /// <summary>
        /// Verifies if the given step size is bigger than 0.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// True if the value is valid.
        /// </returns>
        private static bool IsValidStepSizeReading(object value)
        {
            // The property system passes the candidate value boxed as int.
            return (int)value > 0; // StepSize must be bigger then 0
        }
        #endregion
        #endregion
    }
}
