/*
 * Holds one agent strategy's settings as an immutable value: the constructor stores each argument
 * once into a readonly field, and the properties only return them, so an instance never changes
 * after construction.
 */
namespace ObmeLia.Configuration.Agents.AiAgents
{
    public class AiAgentStrategyDefinition
    {
        private readonly AiAgentStrategyType _type;
        private readonly string _packageName;
        private readonly string _absolutePath;
        private readonly string _pathRelativeToUserHome;
        /// <summary>
        /// Nullable so that an omitted setting (null) stays distinct from an explicit false.
        /// </summary>
        private readonly bool? _collapseProcessTree;
        private readonly AiAgentVersionKey? _versionKey;
        private readonly AiAgentVersionStrategy? _versionStrategy;

        /// <summary>
        /// Only the type is required; every other argument defaults to null, so a caller passing
        /// just type and packageName leaves both path values and the three nullable settings null.
        /// </summary>
        public AiAgentStrategyDefinition(
            AiAgentStrategyType type,
            string packageName = null,
            string absolutePath = null,
            string pathRelativeToUserHome = null,
            bool? collapseProcessTree = null,
            AiAgentVersionKey? versionKey = null,
            AiAgentVersionStrategy? versionStrategy = null)
        {
            // No argument is validated or checked against the others, so any combination,
            // including both paths or neither, is stored as given.
            _type = type;
            _packageName = packageName;
            _absolutePath = absolutePath;
            _pathRelativeToUserHome = pathRelativeToUserHome;
            _collapseProcessTree = collapseProcessTree;
            _versionKey = versionKey;
            _versionStrategy = versionStrategy;
        }

        public AiAgentStrategyType Type
        {
            get { return _type; }
        }

        public string PackageName
        {
            get { return _packageName; }
        }

        public string AbsolutePath
        {
            get { return _absolutePath; }
        }

        public string PathRelativeToUserHome
        {
            get { return _pathRelativeToUserHome; }
        }

        /// <summary>
        /// Returns null when the caller supplied no value, so consumers must choose their own
        /// default.
        /// </summary>
        public bool? CollapseProcessTree
        {
            get { return _collapseProcessTree; }
        }

        public AiAgentVersionKey? VersionKey
        {
            get { return _versionKey; }
        }

        public AiAgentVersionStrategy? VersionStrategy
        {
            get { return _versionStrategy; }
        }
    }
}
