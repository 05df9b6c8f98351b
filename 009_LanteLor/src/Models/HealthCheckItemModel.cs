/*
 * Describes one health-check entry for a remediation entity: its display name, image resource key,
 * a 32 by 32 image size, current health status, and status text for the Ok and Critical states.
 * The constructor gets the name and image key from RemediationEntities and stores the status and
 * optional callback. It then loads both status texts from the supplied HealthStatusResources.
 * ItemText reads the text for the current status, and a non-null callback marks the item as
 * remediated externally.
 */
using System;
using System.Collections.Generic;
using ObmeLia.Enums;
using ObmeLia.Remediation;
using static ObmeLia.Remediation.RemediationEntities;

namespace LanteLor.Models
{
    public class HealthCheckItemModel
    {
        private RemediationEntity _remediationEntity;
        private string _remediationEntityString;
        /// <summary>
        /// Seeded with empty strings in the constructor, then overwritten with resource text by
        /// SetImageAndStatus.
        /// </summary>
        private Dictionary<HealthStatus, string> _statusText;
        private string _imageKey;
        private int _imageWidth;
        private int _imageHeight;
        private HealthStatus _healthStatus;
       
        public RemediationEntity RemediationEntity
        {
            get { return _remediationEntity; }
            private set { _remediationEntity = value; }
        }
        public string RemediationEntityString
        {
            get { return _remediationEntityString; }
            private set { _remediationEntityString = value; }
        }
        public string ImageKey
        {
            get { return _imageKey; }
            private set { _imageKey = value; }
        }
        public int ImageWidth
        {
            get { return _imageWidth; }
            private set { _imageWidth = value; }
        }
        public int ImageHeight
        {
            get { return _imageHeight; }
            private set { _imageHeight = value; }
        }
        public HealthStatus HealthStatus
        {
            get { return _healthStatus; }
            // The internal setter lets code in this assembly change the status after construction,
            // which changes the text ItemText returns.
            internal set { _healthStatus = value; }
        }
        /// <summary>
        /// Throws KeyNotFoundException for any status other than Ok or Critical, since only
        /// those two keys are ever stored.
        /// </summary>
        public string ItemText => _statusText[HealthStatus];
        /// <summary>
        /// Any status other than Ok counts as needing a fix.
        /// </summary>
        public bool NeedsRemediation => HealthStatus != HealthStatus.Ok;


        /// <summary>
        /// Public field; setting it to null after construction turns ExternalRemediation back to
        /// false.
        /// </summary>
        public Action ExternalRemediationCallback;
        public bool ExternalRemediation => ExternalRemediationCallback != null;

        public HealthCheckItemModel(RemediationEntity entity, HealthStatusResources healthStatusResources, HealthStatus healthStatus = HealthStatus.Ok, Action externalRemediationCallback = null)
        {
            RemediationEntity = entity;
            RemediationEntityString = RemediationEntities.EntityToString(RemediationEntity);
            HealthStatus = healthStatus;
            ImageKey = RemediationEntities.ResourceKeyForEntity(RemediationEntity);
            // Both keys must exist before SetImageAndStatus runs, which then replaces the empty
            // strings with the looked-up text.
            _statusText = new Dictionary<HealthStatus, string> { { HealthStatus.Ok, "" }, { HealthStatus.Critical, "" } };
            this.ExternalRemediationCallback = externalRemediationCallback;
            SetImageAndStatus(RemediationEntity, healthStatusResources);
        }

        void SetImageAndStatus(RemediationEntity entity, HealthStatusResources healthStatusResources)
        {
            ImageWidth = 32;
            ImageHeight = 32;

            // Status texts are looked up by the enum's ToString name, not by
            // RemediationEntityString from EntityToString.
            string entityString = entity.ToString();
            _statusText[HealthStatus.Ok] = healthStatusResources.RetrieveStatusText(entityString, HealthStatus.Ok);
            _statusText[HealthStatus.Critical] = healthStatusResources.RetrieveStatusText(entityString, HealthStatus.Critical);
        }
    }
}
