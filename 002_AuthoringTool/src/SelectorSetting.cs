using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// 장치 설정 정보를 가지는 클래스.
    /// </summary>
    [Serializable, XmlRoot("SelectorSetting")]
    public class SelectorSetting : IIdentifiable, IDeepCopieable
    {
        /// <summary>
        /// 고유 ID
        /// </summary>
        [XmlAttribute("ID")]
        public Int64 Id { get; set; }

        /// <summary>
        /// 설정
        /// </summary>
        [XmlElement("Name")]
        public string Name { get; set; }

        /// <summary>
        /// 갱신 시간.
        /// </summary>
        [XmlElement("LastUpdated")]
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// AddProgram keeps at most one pair per key code, but several keys may point at the same
        /// program.
        /// </summary>
        [XmlElement("Programs")]
        public List<ProgramKeyPair> ProgramKeyPairs { get; set; }

        public SelectorSetting(string name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// Id stays -1 until one is assigned, and LastUpdated is the construction time.
        /// </summary>
        public SelectorSetting()
        {
            Id = -1;
            Name = String.Empty;
            LastUpdated = DateTime.Now;
            ProgramKeyPairs = new List<ProgramKeyPair>();
        }

        /// <summary>
        /// A key that is already bound gets its program replaced instead of gaining a second pair.
        /// </summary>
        public void AddProgram(int code, Int64 programId)
        {
            var programKeyPair = ProgramKeyPairs.Where(pk => pk.KeyCode == code).FirstOrDefault();
            if (programKeyPair != null)
            {
                programKeyPair.ProgramId = programId;
            }
            else
            {
                ProgramKeyPairs.Add(new ProgramKeyPair(code, programId));
            }
        }

        /// <summary>
        /// An unbound code is ignored.
        /// </summary>
        public void RemoveProgram(int code)
        {
            var programKeyPair = ProgramKeyPairs.Where(pk => pk.KeyCode == code).FirstOrDefault();
            if (programKeyPair != null)
            {
                ProgramKeyPairs.Remove(programKeyPair);
            }
        }

        public bool CheckContainsProgram(Int64 programID)
        {
            return ProgramKeyPairs.Where(pk => pk.ProgramId == programID).Any();
        }

        public void AfterProgramDeleted(Int64 programID)
        {
            // ToList is needed because removing from the list while the query still enumerates it
            // would throw. Every key bound to the program is removed.
            var deletePairs = ProgramKeyPairs.Where(pk => pk.ProgramId == programID).ToList();
            foreach (var deletePair in deletePairs)
                ProgramKeyPairs.Remove(deletePair);
        }

    }
}
