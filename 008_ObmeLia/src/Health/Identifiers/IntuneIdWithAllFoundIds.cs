/*
 * Read-only pair holding an id string and a found-identifiers object; the constructor sets both
 * once, with no null checks.
 */
namespace ObmeLia.Health.Identifiers
{
    public class IntuneIdWithAllFoundIds
    {
        private readonly string intuneId;
        private readonly FoundIntuneIdentifiers foundIntuneIds;

        public string IntuneId => intuneId;

        public FoundIntuneIdentifiers FoundIntuneIds => foundIntuneIds;

        public IntuneIdWithAllFoundIds(string intuneId, FoundIntuneIdentifiers foundIntuneIds)
        {
            this.intuneId = intuneId;
            this.foundIntuneIds = foundIntuneIds;
        }
    }
}
