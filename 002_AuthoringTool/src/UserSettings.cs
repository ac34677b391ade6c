/*
 * Root of the UserSettings XML document, holding the default user to enter; the constructor starts
 * it with no user.
 */
using System.Xml;
using System.Xml.Serialization;

namespace AuthoringTool
{
    [XmlRoot("UserSettings")]
    public class UserSettings
    {
        [XmlIgnore]
        public const string FileName = "UserSettings.xml";
        
        [XmlElement("DefaultEnterUser")]
        public User DefaultEnterUser { get; set; }

        public UserSettings()
        {
            DefaultEnterUser = null;
        }
    }
}
