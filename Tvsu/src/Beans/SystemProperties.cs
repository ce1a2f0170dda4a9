namespace Tvsu.Beans
{
    /// <summary>The machine type model, OS and OS language of this system.</summary>
    public class SystemProperties
    {
        public string Mtm { get; set; }

        public string Os { get; set; }

        public string OsLanguage { get; set; }
    }
}
