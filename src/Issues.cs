using System.Collections.Generic;
using System.Xml.Serialization;

namespace RPA.ManagedBA
{
    /// <summary>
    /// The problems found during the install, read from the XML file beside the RPA package's log:
    /// &lt;Issues&gt;&lt;Issue Link="https://..."&gt;text&lt;/Issue&gt;&lt;/Issues&gt;.
    /// </summary>
    [XmlRoot("Issues")]
    public class Issues
    {
        [XmlElement("Issue")]
        public List<Issue> Items = new List<Issue>();
    }

    /// <summary>
    /// One problem: its text and, where it has one, a link to read more.
    /// </summary>
    public class Issue
    {
        [XmlText]
        public string Text { get; set; }

        [XmlAttribute("Link")]
        public string Link { get; set; }
    }
}
