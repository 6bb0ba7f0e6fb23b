// Stand-in for the console platform's PRIRORA.StatusBarLib: status and error messages, shown on the
// read-only function "StatusBar" that the surface's status bar is assigned to.
using PRIRORA.AssignerLib;

namespace PRIRORA.StatusBarLib
{
    public class MsgAssignerArgs : ValueEventArgs
    {
        public enum StatusMessageDuration { Short, Long }

        public MsgAssignerArgs(string message, StatusMessageDuration duration)
        {
            Message = message;
            Duration = duration;
        }

        public string Message { get; }

        public StatusMessageDuration Duration { get; }
    }

    public class StatusMsgEventArgs : MsgAssignerArgs
    {
        public StatusMsgEventArgs(string message, StatusMessageDuration duration) : base(message, duration)
        {
        }
    }

    public class ErrorMsgEventArgs : MsgAssignerArgs
    {
        public ErrorMsgEventArgs(string message, StatusMessageDuration duration) : base(message, duration)
        {
        }
    }

    public static class StatusBar
    {
        private static StatusBarFunction s_function;

        public static void SendMessage(StatusMsgEventArgs message) => Show(message);

        public static void SendErrorMessage(ErrorMsgEventArgs message) => Show(message);

        private static void Show(MsgAssignerArgs message)
        {
            (s_function ??= new StatusBarFunction()).SendToDisplays(message);
        }

        internal static void Reset() => s_function = null;

        /// <summary>
        /// Shows nothing until the first message.
        /// </summary>
        private class StatusBarFunction : AssignerFunction
        {
            public StatusBarFunction()
                : base("StatusBar", AssignerRegularity.NonSavable, 0, 0, DisplayAs.Text, null,
                    InputValidity.ReadOnly, OutputValidity.AsIs, DisplayUnits.Integer, LedColourType.Green, false)
            {
            }

            protected override void Input(ValueEventArgs value)
            {
            }
        }
    }
}
