/*
 * Holds the layers under long ids and hands out the lowest free id, so ids left by removed layers
 * are reused; NextId is excluded from XML serialization.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace AuthoringTool
{
    [Serializable]
    [System.Xml.Serialization.XmlRoot]
    public class LayerCollection : AutoIncrementCollection<Layer>
    {
        [System.Xml.Serialization.XmlIgnore]
        public override long NextId
        {
            get
            {
                // For ids {1, 2, 4} and Count 3, i = 3 is the first value Contains reports false
                // for, giving 3; for {1, 2, 3} the loop finds none and returns 4.
                for (long i = 1; i <= this.Count; i++)
                {
                    if (!this.Contains(i)) { return i; }
                }
                return this.Count + 1;
            }
            // Assigned values are discarded, since the id is always recomputed.
            set
            {

            }
        }

        /// <summary>
        /// レイヤオブジェクトのコレクションを取得します
        /// </summary>
        [System.Xml.Serialization.XmlElement("Layer")]
        public override KeyedCollection<long, Layer> Collection { get; set; }


    }
}
