/*
 * Holds one remediation step as read through DataContract serialization, keeping text, image and
 * link as raw strings from the "text", "image" and "link" members.
 */
using System.Runtime.Serialization;

namespace LanteLor.Models
{
    [DataContract]
    public class RawRemediationStep : IRemediationStep
    {
        private string _textStringKey;
        private string _imgKey;
        private string _linkStringKey;
        private int _index;

        [DataMember(Name = "text")]
        public string Text
        {
            get { return _textStringKey; }
            set { _textStringKey = value; }
        }

        [DataMember(Name="image")]
        public string Image
        {
            get { return _imgKey; }
            set { _imgKey = value; }
        }

        [DataMember(Name="link")]
        public string Link
        {
            get { return _linkStringKey; }
            set { _linkStringKey = value; }
        }

        /// <summary>
        /// Index is left out of serialization, so after deserialization it stays zero until other
        /// code assigns it.
        /// </summary>
        [IgnoreDataMember]
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }
    }
}
