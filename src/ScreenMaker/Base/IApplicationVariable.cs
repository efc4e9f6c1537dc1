namespace DRAVEVIO.Robotics.ScreenMaker.Base
{
    /// <summary>
    /// An application variable, known by its name.
    /// </summary>
    public interface IApplicationVariable
    {
        /// <summary>
        /// Gets the variable name
        /// </summary>
        string Name { get; }
    }
}
