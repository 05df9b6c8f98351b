/*
 * Carries one feature id; CommandParser rejects a null or empty fid before building it.
 */
namespace ObmeLia.Command
{
    public class FeatureCommand : ICommand
    {
        public CommandType Type => CommandType.Feature;
        public string FeatureID { get; internal set; }

        public FeatureCommand(string featureId)
        {
            FeatureID = featureId;
        }
    }

}
