namespace GaldaRex.Hardware.Interfaces
{
    using DeviceFunctions;

    /// <summary>
    /// Digital output interface which can be set on or off
    /// </summary>
    internal interface IOutput
    {
        /// <summary>
        /// Reads the output's current state; Set switches it to newState.
        /// </summary>
        Output.OutputStateEnum Get();
        void Set(Output.OutputStateEnum newState);
    }
}
