/*
 * Abstract base for line displays. Show takes a Content holding the lines and passes them on to
 * the protected _Show, and Clear forwards to _Clear. Each concrete display implements both and
 * reports its own width and number of lines.
 */
using GaldaRex.Model;

namespace GaldaRex.Hardware.DeviceFunctions
{
    /// <summary>
    /// Represents a line display
    /// </summary>
    public abstract class LineDisplay : DeviceFunction, Interfaces.ILineDisplay
    {
        /// <summary>
        /// The lines to show on the display
        /// </summary>
        public class Content
        {
            public string[] Lines { get; set; }
        }

        protected LineDisplay(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
            : base(PosFunctionConfig.DeviceFunctionTypeEnum.LineDisplay, parent, posFunction, index, simulation)
        {
        }

        public abstract int DisplayWidth { get; }

        public abstract int NumberOfLines { get; }

        public void Show(Content content)
        {
            // Lines are handed over unchanged and may be null. This base class does not trim them
            // to DisplayWidth or NumberOfLines.
            _Show(content.Lines);
        }

        public void Clear()
        {
            _Clear();
        }

        protected abstract void _Show(string[] lines);

        protected abstract void _Clear();
    }
}
