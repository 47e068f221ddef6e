/*
 * Declares two plain record types with only public string properties and no behaviour. Every
 * value, even those named like flags or dates, is held as text, so any parsing or conversion is
 * left to the code that reads these records.
 */
namespace BelmeDex.Models
{
    public class VersionModel
    {
        public string id { get; set; }
        public string version { get; set; }
        public string forceUpdate { get; set; }
        public string downloadUrl { get; set; }
        public string enabledFlag { get; set; }
        public string downloadUpdater { get; set; }
    }

    public class TemplateInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string noType { get; set; }
        public string common { get; set; }
        public string text { get; set; }
        public string creationDate { get; set; }
        public string updationDate { get; set; }
    }

}
