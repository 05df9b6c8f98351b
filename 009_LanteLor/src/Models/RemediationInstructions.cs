/*
 * Describes the remediation guidance for one entity, loaded through DataContract serialization.
 * Title, description, navigation and help text are stored as resource keys and looked up in
 * LocalizationResources on every read, so each getter returns localized text rather than the value
 * that was set. Steps arrive as RawItems from the "items" member, while Items holds typed
 * IRemediationStep objects, is not serialized, and stays unset until other code fills it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ObmeLia.Remediation;
using static ObmeLia.Remediation.RemediationEntities;
using LanteLor.Resources;

namespace LanteLor.Models
{
    [DataContract]
    public class RemediationInstructions
    {
        private string _navText;
        private string _helpText;
        private string _titleStringKey;
        private string _descriptionStringKey;

        private RemediationEntity _entity;
        private List<RawRemediationStep> _rawItems;
        private List<IRemediationStep> _items;

        /// <summary>
        /// The entity is serialized as a string: writing goes through EntityToString and reading
        /// parses with EntityFromString.
        /// </summary>
        [DataMember(Name = "entity")]
        public string EntityString
        {
            get { return RemediationEntities.EntityToString(Entity); }
            set { Entity = RemediationEntities.EntityFromString(value); }
        }

        public RemediationEntity Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        [DataMember(Name = "title")]
        public string Title
        {
            // Because the getter resolves the key, setting then getting does not round-trip, and
            // serializing writes the localized text in place of the key.
            get { return LocalizationResources.ResourceManager.GetString(_titleStringKey); }
            set { _titleStringKey = value; }
        }

        [DataMember(Name = "description")]
        public string Description
        {
            get { return LocalizationResources.ResourceManager.GetString(_descriptionStringKey); }
            set { _descriptionStringKey = value; }
        }

        [DataMember(Name = "navText")]
        public string NavText
        {
            get { return LocalizationResources.ResourceManager.GetString(_navText); }
            set { _navText = value; }
        }

        [DataMember(Name = "helpText")]
        public string HelpText
        {
            get { return LocalizationResources.ResourceManager.GetString(_helpText); }
            set { _helpText = value; }
        }

        [DataMember(Name = "items")]
        public List<RawRemediationStep> RawItems
        {
            get { return _rawItems; }
            set { _rawItems = value; }
        }
        
        /// <summary>
        /// Items has no DataMember, so it is not filled by deserialization.
        /// </summary>
        public List<IRemediationStep> Items
        {
            get { return _items;  }
            set { _items = value; }
        }
    }
}
