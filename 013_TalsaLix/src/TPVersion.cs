namespace TalsaLix
{
    /// <summary>
    /// The add-in's version, as written into a presentation's last-save tag.
    /// </summary>
    internal class TPVersion
    {
        public override string ToString()
        {
            return ControlModule.AppVersion.ToString();
        }
    }
}
