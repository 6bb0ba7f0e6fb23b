// Stand-in for the console platform's PRIRORA.AssignerLib: the registry of named functions (values
// the software shows) and controls (surface widgets), all in this process. Functions and controls
// meet by name alone; regularities, locations and display metadata are taken and not used.
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
    public enum AssignerRegularity { Regular, C, R, Continuous, NonSavable }

    public enum DisplayAs { Unsigned, Text }

    public enum InputValidity { ReadOnly, Ascii }

    public enum OutputValidity { Normal, AsIs }

    public enum DisplayUnits { Integer, UnsignedInteger }

    public enum LedColourType { Green, Red }

    public enum LedStatus { Off, On }

    public class ValueEventArgs : EventArgs
    {
    }

    public class TextValueEventArgs : ValueEventArgs
    {
        public TextValueEventArgs(string txtValue)
        {
            TxtValue = txtValue;
        }

        public string TxtValue { get; }

        public override bool Equals(object obj)
        {
            return obj is TextValueEventArgs other && TxtValue == other.TxtValue;
        }

        public override int GetHashCode()
        {
            return TxtValue?.GetHashCode() ?? 0;
        }
    }

    public class LedValueEventArgs : ValueEventArgs
    {
        public static readonly LedValueEventArgs On = new LedValueEventArgs(LedStatus.On);
        public static readonly LedValueEventArgs Off = new LedValueEventArgs(LedStatus.Off);

        private LedValueEventArgs(LedStatus status)
        {
            Status = status;
        }

        public LedStatus Status { get; }
    }

    /// <summary>
    /// A named value shown on every control assigned to its name. Creating one registers it; a newer
    /// function of the same name takes the name over.
    /// </summary>
    public abstract class AssignerFunction
    {
        private readonly ValueEventArgs m_initialValue;

        protected AssignerFunction(string name, AssignerRegularity regularity, int group, int member,
            DisplayAs displayAs, ValueEventArgs initialValue, InputValidity inputValidity,
            OutputValidity outputValidity, DisplayUnits displayUnits, LedColourType ledColour, bool option)
        {
            Name = name;
            m_initialValue = initialValue;
            Assigner.TheAssigner.Register(this);
        }

        internal string Name { get; }

        /// <summary>
        /// Null until the function first sends.
        /// </summary>
        public ValueEventArgs LastDisplayedValue { get; private set; }

        internal ValueEventArgs CurrentValue => LastDisplayedValue ?? m_initialValue;

        public void SendToDisplays(ValueEventArgs value)
        {
            LastDisplayedValue = value;
            Assigner.TheAssigner.Deliver(this, value);
        }

        /// <summary>
        /// Receives what a control assigned to this function sends in.
        /// </summary>
        protected abstract void Input(ValueEventArgs value);

        internal void ReceiveInput(ValueEventArgs value) => Input(value);
    }

    public class TextAssignerFunction : AssignerFunction
    {
        private readonly Action<string> m_onInput;

        public TextAssignerFunction(string name, AssignerRegularity regularity, int group, int member,
            TextValueEventArgs initialValue, Action<string> onInput)
            : base(name, regularity, group, member, DisplayAs.Text, initialValue, InputValidity.Ascii,
                OutputValidity.Normal, DisplayUnits.Integer, LedColourType.Green, false)
        {
            m_onInput = onInput;
        }

        public void SendValue(string value)
        {
            SendToDisplays(new TextValueEventArgs(value));
        }

        /// <summary>
        /// Hands the text on and displays nothing by itself.
        /// </summary>
        protected override void Input(ValueEventArgs value)
        {
            m_onInput((value as TextValueEventArgs)?.TxtValue);
        }
    }

    public class ReadonlyLedAssignerFunction : AssignerFunction
    {
        public ReadonlyLedAssignerFunction(string name, AssignerRegularity regularity, int group, int member,
            LedStatus initialStatus)
            : base(name, regularity, group, member, DisplayAs.Unsigned,
                initialStatus == LedStatus.On ? LedValueEventArgs.On : LedValueEventArgs.Off,
                InputValidity.ReadOnly, OutputValidity.Normal, DisplayUnits.Integer, LedColourType.Green, false)
        {
        }

        protected override void Input(ValueEventArgs value)
        {
        }
    }

    /// <summary>
    /// A surface widget: shows what the function of its assigned name displays and sends input to it.
    /// </summary>
    public class AutoEventAssignerControl
    {
        public AutoEventAssignerControl(string name, AssignerRegularity regularity)
        {
        }

        public AutoEventAssignerControl(string name, AssignerRegularity regularity, int group, int member)
        {
        }

        public event EventHandler<ValueEventArgs> DisplayChanged;

        internal string FunctionName { get; set; }

        internal void Display(ValueEventArgs value) => DisplayChanged?.Invoke(this, value);

        /// <summary>
        /// (host) What the surface does when the widget is used.
        /// </summary>
        public void SendInput(ValueEventArgs value)
        {
            Assigner.TheAssigner.FindFunction(FunctionName)?.ReceiveInput(value);
        }
    }

    public class Assigner
    {
        private readonly Dictionary<string, AssignerFunction> m_functions = new Dictionary<string, AssignerFunction>();
        private readonly List<AutoEventAssignerControl> m_controls = new List<AutoEventAssignerControl>();

        public static Assigner TheAssigner { get; internal set; } = new Assigner();

        /// <summary>
        /// The control gets the function's current value at once if the function exists, else as soon
        /// as a function of that name is created.
        /// </summary>
        public void AssignByName(AutoEventAssignerControl control, string functionName,
            AssignerRegularity regularity, int group, int member, AssignerFunctionLocation location)
        {
            control.FunctionName = functionName;
            m_controls.Add(control);
            var function = FindFunction(functionName);
            if (function?.CurrentValue != null)
            {
                control.Display(function.CurrentValue);
            }
        }

        internal AssignerFunction FindFunction(string name)
        {
            return name != null && m_functions.TryGetValue(name, out var function) ? function : null;
        }

        internal void Register(AssignerFunction function)
        {
            m_functions[function.Name] = function;
            if (function.CurrentValue != null)
            {
                Deliver(function, function.CurrentValue);
            }
        }

        /// <summary>
        /// Delivers over a copy of the control list: handlers create functions and controls while
        /// values are being delivered.
        /// </summary>
        internal void Deliver(AssignerFunction function, ValueEventArgs value)
        {
            if (FindFunction(function.Name) != function) return;

            foreach (var control in m_controls.Where(c => c.FunctionName == function.Name).ToList())
            {
                control.Display(value);
            }
        }
    }
}
