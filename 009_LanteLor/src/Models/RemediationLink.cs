/*
 * A link step whose Text setter takes a resource key and whose getter returns the localized string
 * for that key.
 */
using LanteLor.Resources;

namespace LanteLor.Models
{
    public class RemediationLink : IRemediationStep
    {
        private string _linkStringKey;
        private int _index;

        public string Text
        {
            get { return LocalizationResources.ResourceManager.GetString(_linkStringKey); }
            set { _linkStringKey = value; }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        
    }
}
