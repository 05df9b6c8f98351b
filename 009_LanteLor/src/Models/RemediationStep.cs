/*
 * A remediation step with localized text, an image and an index; Text stores a resource key and
 * resolves it on each read, while Image comes back as stored.
 */
using LanteLor.Resources;

namespace LanteLor.Models
{
    public class RemediationStep : IRemediationStep
    {
        private string tStrKey;
        private string img;
        private int index;

        public string Text
        {
            get { return LocalizationResources.ResourceManager.GetString(tStrKey); }
            set { tStrKey = value; }
        }

        public string Image
        {
            get { return img; }
            set { img = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }
    }
}
