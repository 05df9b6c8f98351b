/*
 * Holds a list of remediation entities and can turn it back into a command string; both
 * constructors filter out any entity equal to Empty.
 */
#region 

using System.Collections.Generic;
using System.Linq;
using static ObmeLia.Remediation.RemediationEntities;
using JetBrains.Annotations;

#endregion

namespace ObmeLia.Command
{
    public class RemediationCommand
    {
        /// <summary>
        /// Example: entities rendered as "a" and "b" give "remediation a b"; with no entities the
        /// result is "remediation " with a trailing space.
        /// </summary>
        public string CommandString => "remediation " + string.Join(" ", EntitiesStrings);

        public IList<RemediationEntity> Entities
        {
            get;
            internal set;
        }

        /// <summary>
        /// Builds a new list on every access.
        /// </summary>
        public IList<string> EntitiesStrings => Entities.Select(e => EntityToString(e)).ToList();

        [PublicAPI]
        public const string Name = "remediation";

        public RemediationCommand([ItemNotNull] IList<string> entities)
        {
            // Strings are converted before filtering, so any string that maps to Empty is dropped,
            // not kept.
            Entities = entities.Select(e => EntityFromString(e)).Where(e => e != RemediationEntity.Empty).ToList();
        }

        public RemediationCommand([ItemNotNull] IList<RemediationEntity> entities)
        {
            Entities = entities.Where(e => e != RemediationEntity.Empty).ToList();
        }
    }
}
